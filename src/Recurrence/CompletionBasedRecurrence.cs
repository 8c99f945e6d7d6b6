using System;
using System.Collections.Generic;

namespace TaskWarden.Core.Recurrence;

/// <summary>
/// Computes the next instance of a series where the interval is measured from
/// the last <em>completion</em> timestamp rather than the original schedule.
/// </summary>
/// <remarks>
/// <para>
/// Standard (schedule-based) recurrence advances from the series start date.
/// Completion-based recurrence instead advances from when the user actually
/// marked the previous instance done, which is useful for flexible habits
/// (e.g. "water the plants, I'll skip it if I already did it today").
/// </para>
/// <para>
/// If <paramref name="businessDaysOnly"/> is <c>true</c>, the result is
/// snapped forward to the next business day (skipping weekends and optional
/// holidays).
/// </para>
/// </remarks>
public static class CompletionBasedRecurrence
{
    private enum Frequency
    {
        Daily,
        Weekly,
        Monthly,
        Yearly,
    }

    /// <summary>
    /// Calculates the next occurrence time after the previous instance was
    /// completed at <paramref name="lastCompletedAt"/>.
    /// </summary>
    /// <param name="lastCompletedAt">
    /// The exact time the user marked the previous instance done.
    /// </param>
    /// <param name="intervalRRule">
    /// RFC 5545 RRULE containing <c>FREQ</c> and optionally <c>INTERVAL</c>
    /// (e.g. <c>"RRULE:FREQ=DAILY;INTERVAL=3"</c>).
    /// Recognised frequencies: DAILY, WEEKLY, MONTHLY, YEARLY.
    /// All other RRULE parameters (BYDAY, COUNT, UNTIL, etc.) are ignored.
    /// </param>
    /// <param name="businessDaysOnly">
    /// When <c>true</c>, the computed date is moved forward to the next
    /// business day via <see cref="BusinessDayCalculator.NextBusinessDay"/>.
    /// The time-of-day is preserved.
    /// </param>
    /// <param name="holidays">
    /// Optional holiday set forwarded to
    /// <see cref="BusinessDayCalculator.NextBusinessDay"/> when
    /// <paramref name="businessDaysOnly"/> is <c>true</c>.
    /// </param>
    /// <returns>
    /// The next occurrence after <paramref name="lastCompletedAt"/>, or
    /// <c>null</c> if <paramref name="lastCompletedAt"/> is
    /// <see cref="DateTimeOffset.MinValue"/>, if <paramref name="intervalRRule"/>
    /// does not specify a recognised frequency, or if the computed date falls
    /// outside <see cref="DateTimeOffset"/>'s valid range.
    /// </returns>
    public static DateTimeOffset? GetNextFromCompletion(
        DateTimeOffset lastCompletedAt,
        string intervalRRule,
        bool businessDaysOnly = false,
        IReadOnlySet<DateOnly>? holidays = null
    )
    {
        // An empty rule must read as "no interval" — the same answer a NULL
        // interval rule gives.
        if (string.IsNullOrWhiteSpace(intervalRRule))
        {
            // Empty and whitespace-only rules short-circuit before any parsing.
            return null;
        }

        // DateTimeOffset.MinValue is the "never completed" input sentinel.
        // Rejected BEFORE the rule parse so the sentinel returns null
        // regardless of rule validity.
        if (lastCompletedAt == default || lastCompletedAt == DateTimeOffset.MinValue)
        {
            // default(DateTimeOffset) is treated as "never completed" as well, alongside MinValue.
            return null;
        }

        // The parse fails on an unknown FREQ, a non-positive or non-numeric INTERVAL, or a missing
        // FREQ.
        if (!TryParseInterval(intervalRRule, out var frequency, out var interval))
        {
            return null;
        }

        DateTimeOffset? result;

        try
        {
            result = frequency switch
            {
                Frequency.Daily => lastCompletedAt.AddDays(interval),
                Frequency.Weekly => lastCompletedAt.AddDays(7 * interval),
                Frequency.Monthly => AddMonthsSafe(lastCompletedAt, interval),
                Frequency.Yearly => AddMonthsSafe(lastCompletedAt, 12 * interval),
                _ => null,
            };
        }
        catch (ArgumentOutOfRangeException)
        {
            // DateTimeOffset arithmetic only throws ArgumentOutOfRangeException
            // (result outside the representable range). Callers receive null
            // and can treat the series as exhausted.
            return null;
        }

        if (result is null)
        {
            return null;
        }

        if (businessDaysOnly)
        {
            try
            {
                // The date is taken from the local wall-clock part of the offset, not from UTC, so
                // a late-evening completion uses its own local date.
                var dateOnly = DateOnly.FromDateTime(result.Value.DateTime);
                var nextBizDay = BusinessDayCalculator.NextBusinessDay(dateOnly, holidays);
                var nextBizDt = nextBizDay.ToDateTime(
                    TimeOnly.FromTimeSpan(result.Value.TimeOfDay)
                );
                // The original offset is reused even when the date moves, so the result keeps the
                // same offset as the completion time.
                result = new DateTimeOffset(nextBizDt, result.Value.Offset);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Rare: very edge-case date arithmetic overflow — return null.
                return null;
            }
            catch (InvalidOperationException)
            {
                // No business day found within MaxScanDays — misconfigured holiday set.
                return null;
            }
        }

        return result;
    }

    // ---- RRULE parsing (interval-only) ----------------------------------------

    private static bool TryParseInterval(string rrule, out Frequency frequency, out int interval)
    {
        frequency = Frequency.Daily;
        interval = 1;

        // The prefix match ignores case, and exactly six characters are removed.
        var body = rrule.StartsWith("RRULE:", StringComparison.OrdinalIgnoreCase)
            ? rrule[6..]
            : rrule;

        var hasFreq = false;

        foreach (var part in body.Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            var eq = part.IndexOf('=');
            if (eq < 0)
            {
                // Segments without '=' are skipped rather than failing the parse.
                continue;
            }

            var key = part[..eq].Trim().ToUpperInvariant();
            var value = part[(eq + 1)..].Trim();

            switch (key)
            {
                case "FREQ":
                    if (!TryParseFrequency(value, out frequency))
                    {
                        // An unknown frequency rejects the whole rule, even when an earlier FREQ
                        // segment was valid.
                        return false;
                    }

                    hasFreq = true;
                    break;
                case "INTERVAL":
                    // Unlike RecurrenceEngine, an invalid INTERVAL here rejects the rule instead
                    // of falling back to 1.
                    if (!int.TryParse(value, out var iv) || iv <= 0)
                    {
                        return false;
                    }

                    interval = iv;
                    break;
                    // BYDAY, COUNT, UNTIL, etc. are silently ignored.
            }
        }

        // When FREQ appears more than once, the last valid one wins.
        return hasFreq;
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

    // ---- Arithmetic helpers --------------------------------------------------

    /// <summary>
    /// Adds <paramref name="months"/> calendar months, keeping the day within
    /// the target month's day count and preserving the offset.
    /// </summary>
    private static DateTimeOffset AddMonthsSafe(DateTimeOffset dt, int months)
    {
        // DateTime.AddMonths already clamps the day to the target month's length, so this branch
        // acts only as a guard.
        var result = dt.DateTime.AddMonths(months);
        var maxDay = DateTime.DaysInMonth(result.Year, result.Month);
        if (result.Day > maxDay)
        {
            result = new DateTime(
                result.Year,
                result.Month,
                maxDay,
                result.Hour,
                result.Minute,
                result.Second,
                result.Millisecond
            );
        }

        // The offset is copied from the input even when the target month falls in a different DST
        // period.
        return new DateTimeOffset(result, dt.Offset);
    }
}
