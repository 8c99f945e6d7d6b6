/*
 * Gives tests a mutable IAlarm with fixed defaults for every property, so two fresh instances
 * match field for field. A test can then change a single property and see which comparer modes
 * notice it.
 */
using TaskWarden.Core.Alarm;
using TaskWarden.Core.Recurrence;

namespace Core.Tests;

/// <summary>
/// A plain <see cref="IAlarm"/>, implemented as a host or plug-in would, to hand alarms to
/// <see cref="AlarmComparer"/>. Each instance starts with the same content.
/// </summary>
public sealed class TestAlarm : IAlarm
{
    public string Id { get; set; } = "id-1";
    public string SourceKey { get; set; } = "tests:source";
    public string Version { get; set; } = "v1";
    public string Name { get; set; } = "Stand-up";
    public string? Description { get; set; }
    public string? Location { get; set; } = "Room 4";
    /// <summary>
    /// Lower-case entries, so a copy with "Work" tests case sensitivity and a reversed copy tests
    /// order.
    /// </summary>
    public IList<string>? Categories { get; set; } = ["work", "daily"];
    public string? Organizer { get; set; }
    public string TimeZoneId { get; set; } = "America/New_York";
    /// <summary>
    /// FireAt is 09:00 EST on Jan 5, EndAt is 15 minutes later, and NextFireAt is one day later.
    /// </summary>
    public DateTimeOffset FireAt { get; set; } = new(2026, 1, 5, 9, 0, 0, TimeSpan.FromHours(-5));
    public DateTimeOffset? EndAt { get; set; } = new DateTimeOffset(2026, 1, 5, 9, 15, 0, TimeSpan.FromHours(-5));
    public DateTimeOffset NextFireAt { get; set; } = new(2026, 1, 6, 9, 0, 0, TimeSpan.FromHours(-5));

    /// <summary>
    /// The RDATEs use a UTC offset, and reversing them is expected to leave every comparer mode
    /// unchanged.
    /// </summary>
    public RecurrenceSpec? Recurrence { get; set; } = new()
    {
        RRule = "FREQ=DAILY",
        RDates = [new(2026, 2, 1, 9, 0, 0, TimeSpan.Zero), new(2026, 3, 1, 9, 0, 0, TimeSpan.Zero)],
    };

    public bool IsReminderEnabled { get; set; } = true;
    public DateTimeOffset? ReminderTime { get; set; }
    public AlarmState State { get; set; } = AlarmState.ACTIVE;
    public DateTimeOffset? SnoozedUntil { get; set; }
    public bool IsAudible { get; set; } = true;
    /// <summary>
    /// Keys are inserted as a then b, so a dictionary built as b then a tests that key order is
    /// ignored.
    /// </summary>
    public IDictionary<string, object>? CustomProperties { get; set; } = new Dictionary<string, object> { ["a"] = 1, ["b"] = "x" };
}
