using System;
using System.Collections.Generic;


namespace TaskWarden.Core.Recurrence;

/// <summary>
/// Computes occurrences for a recurrence pattern.
/// </summary>
public interface IRecurrenceEngine
{
    /// <summary>
    /// Returns occurrences in [rangeStart, rangeEnd) inclusive of rangeStart if hit.
    /// Deterministic: same inputs & timezone → same outputs (DST honored).
    /// </summary>
    IReadOnlyList<DateTimeOffset> GetOccurrences(
        RecurrenceSpec spec,
        DateTimeOffset seriesStart,   // anchor for DTSTART
        string timeZoneId,            // e.g., "America/New_York"
        DateTimeOffset rangeStart,
        DateTimeOffset rangeEnd);     // exclusive

    /// <summary>
    /// Returns the next occurrence **strictly after** 'after'. DST-correct.
    /// </summary>
    DateTimeOffset? GetNextOccurrence(
        RecurrenceSpec spec,
        DateTimeOffset seriesStart,
        string timeZoneId,
        DateTimeOffset after);
}
