using System;
using System.Collections.Generic;
using System.Linq;

namespace TaskWarden.Core.Recurrence;

/// <summary>
/// RFC 5545-compatible recurrence engine supporting DAILY, WEEKLY, MONTHLY,
/// and YEARLY frequencies with INTERVAL, BYDAY, COUNT, and UNTIL rules.
/// Also merges explicit RDATE entries and excludes EXDATE entries per RFC 5545.
/// </summary>
/// <remarks>
/// <para>
/// The engine is stateless — no per-tick mutable fields — so it is safe to use
/// as a process-wide singleton (register as <c>AddSingleton&lt;IRecurrenceEngine,
/// RecurrenceEngine&gt;()</c>).
/// </para>
/// <para>
/// Occurrence times are computed on the <see cref="DateTimeOffset"/> timeline
/// directly (absolute-duration arithmetic) using the offset of the series start,
/// so occurrences are never snapped by DST transitions.
/// The resolved time zone is retained for future local-time rules (e.g. a 9 AM
/// wall-clock schedule) and is currently informational only.
/// </para>
/// </remarks>
public sealed class RecurrenceEngine : IRecurrenceEngine
{
    /// <summary>
    /// This is an upper bound on loop iterations after fast-forwarding; a wide range or far-off
    /// target can return a partial or null result once it is reached.
    /// </summary>
    private const int MaxCandidates = 10000;

    /// <inheritdoc />
    public DateTimeOffset? GetNextOccurrence(
        RecurrenceSpec spec,
        DateTimeOffset seriesStart,
        string timeZoneId,
        DateTimeOffset after
    )
    {
        ArgumentNullException.ThrowIfNull(spec);

        // RRULE next occurrence.
        var ruleNext = NextRuleOccurrence(spec, seriesStart, timeZoneId, after);

        // RDATE candidates that are strictly after `after` and not excluded.
        var rDateCandidate = spec
            .RDates.Where(d => d > after && !IsExcluded(d, spec.ExDates))
            .OrderBy(d => d)
            .Cast<DateTimeOffset?>()
            .FirstOrDefault();

        // Return the earlier of the two candidates.
        return ruleNext switch
        {
            null when rDateCandidate is null => null,
            null => rDateCandidate,
            _ when rDateCandidate is null => ruleNext,
            _ when ruleNext.Value <= rDateCandidate.Value => ruleNext,
            _ => rDateCandidate,
        };
    }

    /// <inheritdoc />
    public IReadOnlyList<DateTimeOffset> GetOccurrences(
        RecurrenceSpec spec,
        DateTimeOffset seriesStart,
        string timeZoneId,
        DateTimeOffset rangeStart,
        DateTimeOffset rangeEnd
    )
    {
        ArgumentNullException.ThrowIfNull(spec);

        var results = new List<DateTimeOffset>();

        // ---- RRULE occurrences within the window ----
        if (!string.IsNullOrWhiteSpace(spec.RRule) && TryParseRRule(spec.RRule, out var rule))
        {
            var tz = FindTimeZone(timeZoneId);
            // Each GetOccurrences call rebuilds the series from seriesStart, so COUNT is counted
            // from the series start and not from rangeStart.
            var candidate = FirstRuleCandidate(seriesStart, rule);

            // Fast-forward in one step: each cycle lasts a fixed duration when
            // the rule has a fixed stride (plain INTERVAL of days/weeks), so an
            // overdue task doesn't cost a loop iteration per elapsed day.
            var occurrenceIndex = FastForward(ref candidate, rule, rangeStart);

            for (var guard = 0; guard <= MaxCandidates; guard++)
            {
                // Verify COUNT was not exceeded.
                if (rule.Count.HasValue && occurrenceIndex >= rule.Count.Value)
                {
                    break;
                }

                // Verify UNTIL bound.
                if (rule.Until.HasValue && candidate > rule.Until.Value)
                {
                    break;
                }

                // Stop scanning forward at rangeEnd, which is exclusive.
                if (candidate >= rangeEnd)
                {
                    break;
                }

                // Include if on a BYDAY weekday, within window and not EXDATE.
                var onByDay = rule.IsOnByDay(candidate.DayOfWeek);
                if (onByDay && candidate >= rangeStart && !IsExcluded(candidate, spec.ExDates))
                {
                    results.Add(candidate);
                }

                // EXDATE-excluded and out-of-window candidates still advance the index, so they
                // count toward COUNT; candidates off the BYDAY weekdays are no occurrences.
                candidate = AdvanceByRule(candidate, rule, tz, seriesStart.Day);
                occurrenceIndex += onByDay ? 1 : 0;
            }
        }

        // ---- Merge RDATE ----
        foreach (var d in spec.RDates)
        {
            if (d >= rangeStart && d < rangeEnd && !IsExcluded(d, spec.ExDates))
            {
                // RDATEs bypass COUNT and UNTIL; only the window and EXDATE filter them.
                results.Add(d);
            }
        }

        // Sorting must come before Deduplicate, which only collapses neighbouring entries.
        results.Sort();

        return Deduplicate(results);
    }

    // ---- RRULE single-occurrence ---------------------------------------

    private static DateTimeOffset? NextRuleOccurrence(
        RecurrenceSpec spec,
        DateTimeOffset seriesStart,
        string timeZoneId,
        DateTimeOffset after
    )
    {
        if (string.IsNullOrWhiteSpace(spec.RRule))
        {
            return null;
        }

        if (!TryParseRRule(spec.RRule, out var rule))
        {
            return null;
        }

        var tz = FindTimeZone(timeZoneId);
        var candidate = FirstRuleCandidate(seriesStart, rule);

        // Only candidates strictly after `after` are returned, so jump the
        // grid to the last non-past slot up front instead of stepping one
        // fixed stride at a time through the (possibly very large) backlog.
        // The guard keeps the UNTIL/COUNT/MaxCandidates overrun checks below.
        var occurrenceIndex = FastForward(ref candidate, rule, after);

        for (var guard = 0; guard <= MaxCandidates; guard++)
        {
            if (rule.Count.HasValue && occurrenceIndex >= rule.Count.Value)
            {
                return null;
            }

            if (rule.Until.HasValue && candidate > rule.Until.Value)
            {
                return null;
            }

            // The comparison is strict, so an occurrence exactly at `after` is skipped.
            var onByDay = rule.IsOnByDay(candidate.DayOfWeek);
            if (onByDay && candidate > after && !IsExcluded(candidate, spec.ExDates))
            {
                return candidate;
            }

            candidate = AdvanceByRule(candidate, rule, tz, seriesStart.Day);
            occurrenceIndex += onByDay ? 1 : 0;
        }

        return null;
    }

    /// <summary>
    /// Advances <paramref name="candidate"/> along the arithmetic progression
    /// of a fixed-stride rule up to the last grid slot that is not past
    /// <paramref name="notPast"/>, and returns how many slots were skipped.
    /// No-op (returns 0) when the rule has no fixed stride.
    /// </summary>
    /// <remarks>
    /// Stepping via <see cref="TimeSpan"/> gives exactly what the step loop
    /// computes (the offset stays fixed), without one candidate-guard
    /// iteration per period.
    /// </remarks>
    private static long FastForward(
        ref DateTimeOffset candidate,
        RRuleParts rule,
        DateTimeOffset notPast
    )
    {
        // A candidate already at or past the target needs no jump.
        if (FixedStride(rule) is not { } stride || candidate >= notPast)
        {
            return 0;
        }

        // Example: daily stride, candidate Jan 1 and notPast Jan 11 09:00 give 10 periods; 9 are
        // skipped, so the loop starts at Jan 10.
        var periodsToSkip = (notPast - candidate).Ticks / stride.Ticks;
        // Skipping one period or none would leave nothing to jump, since one period is always kept
        // back.
        if (periodsToSkip <= 1)
        {
            return 0; // the following step loop handles these cheaply
        }

        // Land one period before the target: the step loop emits `candidate`
        // when candidate > notPast, which covers the exactly-on-boundary case.
        var skipped = periodsToSkip - 1;
        candidate = candidate.AddTicks(stride.Ticks * skipped);
        return skipped;
    }

    /// <summary>
    /// Duration of one recurrence period when that period is independent of
    /// where in the month/year it falls — a plain <c>INTERVAL</c> of unfiltered
    /// days or weeks — else <c>null</c>. BYDAY makes a "week" irregular
    /// (Mon→Wed jumps again), and MONTHLY/YEARLY stride in calendar months;
    /// both keep the stepwise path.
    /// </summary>
    private static TimeSpan? FixedStride(RRuleParts rule) =>
        rule.Frequency switch
        {
            Frequency.Daily when rule.ByDay.Count == 0 && rule.Interval <= 365000 => TimeSpan.FromDays(rule.Interval),
            Frequency.Weekly when rule.ByDay.Count == 0 && rule.Interval <= 52142 =>
                TimeSpan.FromDays(7 * rule.Interval), // 7 * 52142 ≈ 365000 days, as for DAILY
            _ => null,
        };

    /// <summary>
    /// The rule's first grid candidate. A weekly series whose anchor's weekday
    /// is not among its BYDAY values starts at the first listed weekday
    /// AFTER the anchor (RFC 5545 defines the occurrences within the series
    /// week, not the anchor itself, for frequencies above DAILY). Restricted
    /// to Weekly: for DAILY/MONTHLY/YEARLY the filter changes the frequency
    /// grid itself rather than which period's values appear, and for WEEKLY
    /// without BYDAY the grid starts at the anchor.
    /// </summary>
    private static DateTimeOffset FirstRuleCandidate(
        DateTimeOffset seriesStart,
        RRuleParts rule
    ) =>
        rule.Frequency == Frequency.Weekly
        && rule.ByDay.Count > 0
        && !rule.ByDay.Contains(seriesStart.DayOfWeek)
            ? AdvanceToNextByDay(seriesStart, rule.ByDay, 1)
            : seriesStart;

    /// <summary>
    /// Drops adjacent duplicates from a sorted candidate list. An RDATE
    /// occurrence can coincide exactly with an RRULE occurrence; merged
    /// occurrences that resolve to the same instant are collapsed to a
    /// single entry.
    /// </summary>
    private static IReadOnlyList<DateTimeOffset> Deduplicate(List<DateTimeOffset> sorted)
    {
        if (sorted.Count < 2)
        {
            return sorted;
        }

        var unique = new List<DateTimeOffset>(sorted.Count) { sorted[0] };
        for (var i = 1; i < sorted.Count; i++)
        {
            // UTC comparison: the same instant with different offsets counts
            // as one occurrence (the merged set is sorted by instant).
            if (sorted[i].UtcDateTime != unique[^1].UtcDateTime)
            {
                unique.Add(sorted[i]);
            }
        }

        return unique;
    }

    // ---- RRULE parsing and advancement ---------------------------------

    /// <summary>
    /// Parsed subset of an RFC 5545 RRULE string covering FREQ, INTERVAL,
    /// BYDAY, COUNT, and UNTIL. Sufficient for unit-testable DST handling
    /// without relying on an external library.
    /// </summary>
    private sealed class RRuleParts
    {
        public Frequency Frequency { get; set; }
        /// <summary>
        /// A rule without INTERVAL, or with an invalid one, steps by 1.
        /// </summary>
        public int Interval { get; set; } = 1;

        /// <summary>Days of the week from BYDAY. Empty means no filter.</summary>
        public List<DayOfWeek> ByDay { get; set; } = [];

        /// <summary>Whether <paramref name="day"/> passes the BYDAY filter.</summary>
        public bool IsOnByDay(DayOfWeek day) => ByDay.Count == 0 || ByDay.Contains(day);

        public int? Count { get; set; }
        public DateTimeOffset? Until { get; set; }
    }

    private enum Frequency
    {
        Daily,
        Weekly,
        Monthly,
        Yearly,
    }

    private static bool TryParseRRule(string rrule, out RRuleParts parts)
    {
        parts = new RRuleParts();

        // Strip the "RRULE:" prefix if present.
        var body = rrule.StartsWith("RRULE:", StringComparison.OrdinalIgnoreCase)
            ? rrule[6..]
            : rrule;

        var freqFound = false;

        foreach (var part in body.Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            var eq = part.IndexOf('=');
            if (eq < 0)
            {
                continue;
            }

            var key = part[..eq].Trim().ToUpperInvariant();
            var value = part[(eq + 1)..].Trim();

            switch (key)
            {
                case "FREQ":
                    if (!TryParseFrequency(value, out var freq))
                    {
                        return false;
                    }

                    parts.Frequency = freq;
                    freqFound = true;
                    break;

                case "INTERVAL":
                    if (!int.TryParse(value, out var interval) || interval <= 0)
                    {
                        // Treat invalid INTERVAL as absent (default 1).
                        break;
                    }

                    parts.Interval = interval;
                    break;

                case "COUNT":
                    // COUNT of zero or a negative number is accepted and makes the rule produce no
                    // occurrences.
                    if (!int.TryParse(value, out var count))
                    {
                        return false;
                    }

                    parts.Count = count;
                    break;

                case "UNTIL":
                    if (!RRuleHelper.TryParseUntil(value, out var until))
                    {
                        return false;
                    }

                    parts.Until = until;
                    break;

                case "BYDAY":
                    // Unrecognised day tokens are dropped; if none remain, ByDay is empty and the
                    // rule behaves as having no BYDAY filter.
                    parts.ByDay =
                    [
                        .. value
                            .Split(',', StringSplitOptions.RemoveEmptyEntries)
                            .Select(ParseDayOfWeek)
                            .Where(d => d.HasValue)
                            .Select(d => d!.Value),
                    ];
                    break;
            }
        }

        return freqFound;
    }

    private static bool TryParseFrequency(string value, out Frequency frequency)
    {
        switch (value.ToUpperInvariant())
        {
            case "DAILY":
                frequency = Frequency.Daily;
                return true;
            case "WEEKLY":
                frequency = Frequency.Weekly;
                return true;
            case "MONTHLY":
                frequency = Frequency.Monthly;
                return true;
            case "YEARLY":
                frequency = Frequency.Yearly;
                return true;
            default:
                frequency = Frequency.Daily;
                return false;
        }
    }

    /// <summary>
    /// Advances the candidate time by one recurrence step using exact day/week/month
    /// arithmetic on the DateTimeOffset timeline so the interval is honoured
    /// without rounding through midnight. <paramref name="seriesDay"/> is the
    /// series start's day of month, which MONTHLY and YEARLY steps return to.
    /// </summary>
    private static DateTimeOffset AdvanceByRule(
        DateTimeOffset current,
        RRuleParts rule,
        TimeZoneInfo tz,
        int seriesDay
    )
    {
        var n = rule.Interval;

        // The tz argument is not used in any branch; all arithmetic stays on the start's offset.
        return rule.Frequency switch
        {
            // DAILY: add days directly — exact, no DST rounding for date arithmetic.
            Frequency.Daily => current.AddDays(n),

            // WEEKLY with BYDAY: move to the next matching weekday, skipping the
            // extra interval weeks when the match wraps into the next week.
            // Without BYDAY: plain 7-day jumps.
            Frequency.Weekly when rule.ByDay.Count > 0 => AdvanceToNextByDay(
                current,
                rule.ByDay,
                n
            ),
            Frequency.Weekly => current.AddDays(7 * n),

            // MONTHLY: keep the series' day-of-month; clamp to the month's last
            // day when the target month is shorter (e.g. Jan 31 + 1 -> Feb 28,
            // then Mar 31).
            Frequency.Monthly => AddMonthsPreservingTime(current, n, seriesDay),

            // YEARLY: same clamped month stride as MONTHLY, 12 months per step.
            Frequency.Yearly => AddMonthsPreservingTime(current, 12 * n, seriesDay),

            _ => current.AddDays(n),
        };
    }

    /// <summary>
    /// Returns the next date after <paramref name="current"/> that falls on one
    /// of the <paramref name="byDay"/> weekdays, skipping
    /// <paramref name="weekInterval"/> - 1 further weeks when the match wraps
    /// into the following week.
    /// </summary>
    private static DateTimeOffset AdvanceToNextByDay(
        DateTimeOffset current,
        List<DayOfWeek> byDay,
        int weekInterval
    )
    {
        // Scan forward day-by-day until we hit a matching weekday.
        for (var i = 1; i <= 7; i++)
        {
            var next = current.AddDays(i);
            if (byDay.Contains(next.DayOfWeek))
            {
                // Check whether we have exceeded the week boundary; weeks start on
                // Monday, RFC 5545's default WKST, so Sunday ends a week.
                // If the weekday distance would land in a later week the interval
                // constraint says to skip; for INTERVAL = 1 this never triggers.
                if (((int)next.DayOfWeek + 6) % 7 <= ((int)current.DayOfWeek + 6) % 7 && weekInterval > 1)
                {
                    // Wrap forward by (weekInterval - 1) more weeks.
                    next = next.AddDays(7 * (weekInterval - 1));
                }

                return next;
            }
        }

        // Fallback: advance by the full interval in weeks.
        return current.AddDays(7 * weekInterval);
    }

    /// <summary>
    /// Adds <paramref name="months"/> calendar months and moves to day
    /// <paramref name="day"/>, kept within the target month's day count,
    /// preserving the offset.
    /// </summary>
    private static DateTimeOffset AddMonthsPreservingTime(DateTimeOffset dt, int months, int day)
    {
        var result = dt.DateTime.AddMonths(months);

        // Return to the series' day, clamped if the target month has fewer days. Moving by whole
        // days keeps the time of day.
        var lastDayOfMonth = DateTime.DaysInMonth(result.Year, result.Month);
        result = result.AddDays(Math.Min(day, lastDayOfMonth) - result.Day);

        return new DateTimeOffset(result, dt.Offset);
    }

    private static DayOfWeek? ParseDayOfWeek(string abbrev) =>
        abbrev.Trim().ToUpperInvariant() switch
        {
            "MO" => DayOfWeek.Monday,
            "TU" => DayOfWeek.Tuesday,
            "WE" => DayOfWeek.Wednesday,
            "TH" => DayOfWeek.Thursday,
            "FR" => DayOfWeek.Friday,
            "SA" => DayOfWeek.Saturday,
            "SU" => DayOfWeek.Sunday,
            _ => null,
        };

    // ---- Shared helpers ------------------------------------------------

    private static bool IsExcluded(
        DateTimeOffset candidate,
        IList<DateTimeOffset> exDates
    ) => exDates.Any(ex => Math.Abs((ex - candidate).TotalSeconds) < 1);

    /// <summary>
    /// Finds the <see cref="TimeZoneInfo"/> for <paramref name="timeZoneId"/>,
    /// falling back to <see cref="TimeZoneInfo.Local"/> when the ID cannot be
    /// resolved (e.g. test environments without the full ICU tz database).
    /// </summary>
    private static TimeZoneInfo FindTimeZone(string timeZoneId)
    {
        try
        {
            return TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
        }
        catch (Exception ex)
            when (ex is TimeZoneNotFoundException or InvalidTimeZoneException or ArgumentException or OutOfMemoryException)
        {
            // Any of these lookup failures falls back to the local zone rather than being raised
            // to the caller.
            return TimeZoneInfo.Local;
        }
    }
}
