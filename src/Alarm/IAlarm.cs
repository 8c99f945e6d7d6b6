using System;
using System.Collections.Generic;
using TaskWarden.Core.Recurrence;


namespace TaskWarden.Core.Alarm;

/// <summary>
/// Represents an alarm.
/// </summary>
public interface IAlarm
{
    /// <summary>
    /// <para>Gets or sets the unique identifier that persists across all alarm sources.</para>
    /// <para>This identifier is a mandatory field without restrictions on value.</para>
    /// </summary>
    string Id { get; set; }

    /// <summary>
    /// <para>Gets or sets the identifier of the alarm source.</para>
    /// <para>This identifier is a mandatory field and serves as the key to differentiate alarm sources within the application.</para>
    /// </summary>
    string SourceKey { get; set; }

    /// <summary>
    /// <para>Gets or sets the version number of the alarm.</para>
    /// <para>This version is a mandatory field. Used for change tracking and concurrency control across different alarm sources.</para>
    /// <para>Editing the alarm from any alarm source should automatically update this member.</para>
    /// </summary>
    string Version { get; set; }

    /// <summary>
    /// <para>Gets or sets the name of the task associated with this alarm.</para>
    /// <para>This name is set by the user via an UI and has no character restrictions.</para>
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// <para>Gets or sets the description of the task associated with this alarm.</para>
    /// <para>This description is set by the user via an UI and has no character restrictions.</para>
    /// </summary>
    string? Description { get; set; }

    /// <summary>
    /// <para>Gets or sets the location of the task associated with this alarm.</para>
    /// <para>This location is set by the user via an UI and has no character restrictions.</para>
    /// </summary>
    string? Location { get; set; }

    /// <summary>
    /// <para>Gets or sets the categories assigned to the task associated with this alarm.</para>
    /// <para>Categories help organize and group related tasks by user defined types.</para>
    /// <para>A single category is a white space trimmed, case-sensitive string without character restrictions.</para>
    /// <para><c>No other category can have the same name within the same alarm, ignoring white spaces and casing.</c></para>
    /// <para>Alarms can have multiple categories. <c>A list is used over a comma separated single string for easier management.</c></para>
    /// </summary>
    IList<string>? Categories { get; set; }

    /// <summary>
    /// <para>Gets or sets the organizer of the task associated with this alarm.</para>
    /// <para>Sometimes this can be thought of the creator of the task.</para>
    /// <para>This information can be used for reporting and collaboration purposes.</para>
    /// <para>This organizer is sometimes set by the user based on information retrieved from other sources, such as the calendar application.</para>
    /// <para>This organizer has no character restrictions and letter casing.</para>
    /// </summary>
    string? Organizer { get; set; }

    /// <summary>
    /// <para>Gets or sets the time zone ID of the task associated with this alarm.</para>
    /// <para>Such as <c>US/Eastern</c> (case-sensitive).</para>
    /// </summary>
    string TimeZoneId { get; set; }

    /// <summary>
    /// <para>Gets or sets the date and time when the alarm is scheduled to fire.</para>
    /// <para>This member also serves the as the start time for one time tasks.</para>
    /// </summary>
    DateTimeOffset FireAt { get; set; }

    /// <summary>
    /// <para>Gets or sets the ending date and time for the task associated with this alarm.</para>
    /// <para>This member is optional and may be <c>null</c> if no ending time is specified for one time tasks.</para>
    /// </summary>
    DateTimeOffset? EndAt { get; set; }

    /// <summary>
    /// <para>Gets or sets ut the next scheduled firing time for the alarm.</para>
    /// <para>This is calculated based on the recurrence rules, if applicable.</para>
    /// </summary>
    DateTimeOffset NextFireAt { get; set; }

    /// <summary>
    /// <para>Gets or sets the recurrence specification for this alarm.</para>
    /// </summary>
    RecurrenceSpec? Recurrence { get; set; }

    /// <summary>
    /// <para>Gets a value indicating whether a reminder is enabled for this alarm.</para>
    /// <para>When enabled and configured, an alarm notification will be triggered at <seealso cref="ReminderTime"/> prior to the scheduled <seealso cref="NextFireAt"/>.</para>
    /// </summary>
    bool IsReminderEnabled { get; set; }

    /// <summary>
    /// <para>Gets or sets the time offset for the reminder notification.</para>
    /// <para>This member is optional and may be <c>null</c> if no reminder is configured.</para>
    /// </summary>
    DateTimeOffset? ReminderTime { get; set; }

    /// <summary>
    /// <para>Gets or sets the current state of the alarm.</para>
    /// <para>Represents the alarm lifecycle (e.g., Active, Snoozed, Dismissed).</para>
    /// </summary>
    AlarmState State { get; set; }

    /// <summary>
    /// <para>Gets or sets the time until which the alarm has been snoozed.</para>
    /// <para>When <see cref="AlarmState.SNOOZED"/>, the alarm will be in this state until this time is reached.</para>
    /// <para>This member is optional and may be <c>null</c> if the alarm is not currently snoozed.</para>
    /// </summary>
    DateTimeOffset? SnoozedUntil { get; set; }

    /// <summary>
    /// <para>Gets or sets a value indicating whether the alarm notification should play a sound.</para>
    /// </summary>
    bool IsAudible { get; set; }

    /// <summary>
    /// Custom properties for the alarm. Any source-specific key-value data can be stored here.
    /// </summary>
    IDictionary<string, object>? CustomProperties { get; set; }
}
