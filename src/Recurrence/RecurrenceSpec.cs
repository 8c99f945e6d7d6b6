using System;
using System.Collections.Generic;

namespace TaskWarden.Core.Recurrence;

/// <summary>
/// Immutable recurrence specification containing an RRULE string plus explicit
/// supplemental (RDATE) and excluded (EXDATE) occurrence lists.
/// </summary>
public sealed class RecurrenceSpec
{
    /// <summary>
    /// RFC 5545 RRULE string, e.g. "RRULE:FREQ=DAILY;INTERVAL=1".
    /// May be null when only explicit date occurrences are used.
    /// </summary>
    public string? RRule { get; set; }

    /// <summary>Explicit additional occurrences beyond the rule (RDATE).</summary>
    public IList<DateTimeOffset> RDates { get; set; } = [];

    /// <summary>Occurrences to suppress even if the rule would generate them (EXDATE).</summary>
    public IList<DateTimeOffset> ExDates { get; set; } = [];
}
