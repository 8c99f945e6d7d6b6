/*
 * Reads a subset of iCalendar RRULE text, the FREQ, INTERVAL, COUNT and UNTIL keys, to find the
 * next occurrence after the current UTC time or to describe the rule in words. Both public methods
 * go through Parse, which yields null without FREQ and marks a bad COUNT or UNTIL as invalid
 * bounds. Both then reject unsupported frequencies, intervals below one and invalid bounds.
 * Occurrences are computed from the start date by Advance, with the start itself counted as
 * occurrence zero.
 */
using System.Globalization;

namespace TaskWarden.Core.Recurrence;

public static class RRuleHelper
{
    private const string Daily = "DAILY";
    private const string Weekly = "WEEKLY";
    private const string Monthly = "MONTHLY";
    private const string Yearly = "YEARLY";
    private const DateTimeStyles UntilStyles = DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal;
    private static readonly string[] UntilDateTimeFormats =
    {
        "yyyyMMdd'T'HHmmss'Z'",
        "yyyyMMdd'T'HHmmss",
        "yyyy-MM-dd'T'HH:mm:ss'Z'",
        "yyyy-MM-dd'T'HH:mm:ss"
    };
    private static readonly string[] UntilDateOnlyFormats =
    {
        "yyyyMMdd",
        "yyyy-MM-dd"
    };

    /// <summary>
    /// MaxIndex is the zero-based index of the last allowed occurrence, derived from COUNT;
    /// BoundsValid is false when COUNT or UNTIL was present but unusable.
    /// </summary>
    private readonly record struct ParsedRule(
        string Freq,
        int Interval,
        long? MaxIndex,
        DateTimeOffset? Until,
        bool BoundsValid);

    public static DateTimeOffset? GetNextDueDate(string rrule, DateTimeOffset startDate)
    {
        ParsedRule? ruleResult = Parse(rrule);
        if (!ruleResult.HasValue)
        {
            return null;
        }

        ParsedRule rule = ruleResult.Value;
        if (!IsSupported(rule.Freq) || rule.Interval < 1 || !rule.BoundsValid)
        {
            return null;
        }

        // COUNT=1 gives MaxIndex 0, meaning the start date is the only occurrence, so there is no
        // next one.
        if (rule.MaxIndex.HasValue && rule.MaxIndex.Value < 1)
        {
            return null;
        }

        // Now is read once so every comparison below uses the same instant; index 1 is the first
        // occurrence after the start.
        DateTimeOffset now = DateTimeOffset.UtcNow;
        long index = 1;
        DateTimeOffset? candidate = Advance(rule.Freq, startDate, rule.Interval);
        if (!candidate.HasValue)
        {
            return null;
        }

        if (candidate.Value <= now)
        {
            // Jumps close to now in one step, so a long-past start date does not need thousands of
            // loop iterations. Each candidate is counted from the start date, so a day clamped in a
            // short month does not carry into later months.
            long whole = WholeIntervalsBetween(rule.Freq, rule.Interval, candidate.Value, now);
            if (whole > 0)
            {
                // Example: daily, interval 2, now 12.5 days after start: the first candidate is
                // day 2 and whole is 4, so the jump lands on day 10, and the loop then steps to
                // day 12 and day 14, the first past now, ending with index 7.
                DateTimeOffset? jumped = Advance(rule.Freq, startDate, (index + whole) * rule.Interval);
                if (!jumped.HasValue)
                {
                    return null;
                }

                candidate = jumped;
                index += whole;
            }

            // Caps the stepping so a short estimate cannot loop indefinitely; if now is still not
            // passed, the check below returns null.
            const int safety = 64;
            for (int i = 0; i < safety && candidate.Value <= now; i++)
            {
                DateTimeOffset? next = Advance(rule.Freq, startDate, (index + 1) * rule.Interval);
                if (!next.HasValue)
                {
                    return null;
                }

                candidate = next;
                index++;
            }
        }

        if (candidate.Value <= now)
        {
            return null;
        }

        // Example: COUNT=3 gives MaxIndex 2, so indexes 0 through 2 are allowed and index 3 ends
        // the series.
        if (rule.MaxIndex.HasValue && index > rule.MaxIndex.Value)
        {
            return null;
        }

        if (rule.Until.HasValue && candidate.Value > rule.Until.Value)
        {
            return null;
        }

        return candidate;
    }

    public static string ToHumanReadable(string rrule)
    {
        ParsedRule? ruleResult = Parse(rrule);
        if (!ruleResult.HasValue)
        {
            return "No schedule";
        }

        ParsedRule rule = ruleResult.Value;
        if (!IsSupported(rule.Freq) || rule.Interval < 1 || !rule.BoundsValid)
        {
            return "Unsupported schedule";
        }

        // The default arm means yearly, since IsSupported has already admitted only the four
        // frequencies; FREQ=WEEKLY with INTERVAL=3 reads Every 3 weeks.
        var (unit, unitPlural) = rule.Freq switch
        {
            Daily => ("day", "days"),
            Weekly => ("week", "weeks"),
            Monthly => ("month", "months"),
            _ => ("year", "years"),
        };

        return rule.Interval == 1 ? $"Every {unit}" : $"Every {rule.Interval} {unitPlural}";
    }

    private static bool IsSupported(string freq) =>
        freq == Daily || freq == Weekly || freq == Monthly || freq == Yearly;

    private static ParsedRule? Parse(string rrule)
    {
        if (string.IsNullOrWhiteSpace(rrule))
        {
            return null;
        }

        // Strips an optional case-insensitive RRULE: prefix, whose length is six.
        string body = rrule.StartsWith("RRULE:", StringComparison.OrdinalIgnoreCase)
            ? rrule[6..]
            : rrule;

        string? freq = null;
        int interval = 1;
        long? maxIndex = null;
        DateTimeOffset? until = null;
        bool boundsValid = true;

        // Parts without an equals sign and keys other than the four handled ones are ignored. A
        // repeated key overwrites the earlier value, though an invalid COUNT or UNTIL leaves
        // boundsValid false. An unparsable INTERVAL keeps the default of 1.
        foreach (string part in body.Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            int separatorIndex = part.IndexOf('=', StringComparison.Ordinal);
            if (separatorIndex < 0)
            {
                continue;
            }

            string key = part[..separatorIndex].Trim().ToUpperInvariant();
            string value = part[(separatorIndex + 1)..].Trim();

            switch (key)
            {
                case "FREQ":
                    freq = value.ToUpperInvariant();
                    break;
                case "INTERVAL":
                    if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsedInterval))
                    {
                        interval = parsedInterval;
                    }

                    break;
                case "COUNT":
                    if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int count) && count >= 1)
                    {
                        maxIndex = count - 1L;
                    }
                    else
                    {
                        maxIndex = null;
                        boundsValid = false;
                    }

                    break;
                case "UNTIL":
                    if (TryParseUntil(value, out DateTimeOffset parsedUntil))
                    {
                        until = parsedUntil;
                    }
                    else
                    {
                        until = null;
                        boundsValid = false;
                    }

                    break;
            }
        }

        return freq is null ? null : new ParsedRule(freq, interval, maxIndex, until, boundsValid);
    }

    internal static bool TryParseUntil(string value, out DateTimeOffset until)
    {
        // Both styles make values without a Z read as UTC and normalize the result to offset zero.
        if (DateTimeOffset.TryParseExact(
                value,
                UntilDateTimeFormats,
                CultureInfo.InvariantCulture,
                UntilStyles,
                out until))
        {
            return true;
        }

        if (DateTimeOffset.TryParseExact(
                value,
                UntilDateOnlyFormats,
                CultureInfo.InvariantCulture,
                UntilStyles,
                out DateTimeOffset dateOnly))
        {
            // Treat a date-only UNTIL as inclusive through the end of that UTC day.
            until = dateOnly.AddDays(1).AddTicks(-1);
            return true;
        }

        until = default;
        return false;
    }

    /// <summary>
    /// Estimates how many whole intervals can be skipped from from toward to. Months and years are
    /// counted by calendar fields only, ignoring day and time, so one whole interval is held back
    /// and the caller's loop steps the rest.
    /// </summary>
    private static long WholeIntervalsBetween(string freq, int interval, DateTimeOffset from, DateTimeOffset to)
    {
        if (to <= from)
        {
            return 0;
        }

        long units = freq switch
        {
            Daily => (long)(to - from).TotalDays,
            Weekly => (long)((to - from).TotalDays / 7d),
            Monthly => ((long)to.Year - from.Year) * 12L + (to.Month - from.Month),
            _ => (long)to.Year - from.Year,
        };

        long whole = units / interval;
        return whole > 0 ? whole - 1 : 0;
    }

    /// <summary>
    /// Adds units of the frequency to from; month and year counts must fit an int, and a result
    /// outside the DateTimeOffset range or an overflowing count yields null instead of an
    /// exception.
    /// </summary>
    private static DateTimeOffset? Advance(string freq, DateTimeOffset from, long units)
    {
        try
        {
            return freq switch
            {
                Daily => from.AddDays(units),
                Weekly => from.AddDays(units * 7d),
                Monthly => from.AddMonths(checked((int)units)),
                _ => from.AddYears(checked((int)units)),
            };
        }
        catch (ArgumentOutOfRangeException)
        {
            return null;
        }
        catch (OverflowException)
        {
            return null;
        }
    }
}
