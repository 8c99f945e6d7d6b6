using System;
using System.Collections.Generic;
using TaskWarden.Core.Alarm;


namespace TaskWarden.Core.AlarmManager;

/// <summary>
/// Merges freshly fetched alarms into a bounded rolling cache and computes effective snoozes.
/// </summary>
public interface IAlarmCacheMerger
{
    /// <summary>
    /// Merges <paramref name="fetched"/> alarms into the cache for the given <paramref name="sourceKey"/>
    /// over the window <c>[windowFromUtc, windowToUtc)</c>, preserving user actions.
    /// </summary>
    IReadOnlyList<IAlarm> Merge(
        string sourceKey,
        IReadOnlyList<IAlarm> fetched,
        DateTimeOffset windowFromUtc,
        DateTimeOffset windowToUtc);

    /// <summary>
    /// Records a user action so subsequent merges can enforce idempotency and effective snoozes.
    /// </summary>
    void RecordAction(string sourceKey, string alarmId, AlarmAction action, IAlarm? alarm);
}
