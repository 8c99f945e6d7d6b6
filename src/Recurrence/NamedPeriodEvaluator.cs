using System;

namespace TaskWarden.Core.Recurrence;

/// <summary>
/// Determines whether a calendar date falls within a named period defined by
/// a recurring start/end month-day pair. Supports periods that span the year
/// boundary (e.g. Apr 15 → Jan 14).
/// </summary>
/// <remarks>
/// All dates are treated as <see cref="DateOnly"/> and compared on their
/// (Month, Day) pair alone, ignoring the year. February 29 is accepted
/// without special handling — leap-day callers should pass (2, 28) or
/// (3, 1) as their boundary if they want "entire month" semantics.
/// </remarks>
public static class NamedPeriodEvaluator
{
    /// <summary>
    /// Returns <c>true</c> when <paramref name="date"/> falls within the period
    /// defined by <paramref name="startMonth"/>/<paramref name="startDay"/> and
    /// <paramref name="endMonth"/>/<paramref name="endDay"/>, using
    /// (Month, Day) comparison that ignores the year.
    /// </summary>
    /// <remarks>
    /// When the period wraps the year boundary (start is later in the calendar
    /// than end, e.g. Apr 15 → Jan 14), the check is
    /// <c>date ≥ start OR date ≤ end</c>. When start ≤ end the check is
    /// <c>start ≤ date ≤ end</c>.
    /// </remarks>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Any month or day value is outside the ranges 1–12 or 1–DaysInMonth.
    /// February's day count uses 2024 (leap year) so Feb 29 is valid.
    /// </exception>
    public static bool IsInPeriod(
        DateOnly date,
        int startMonth,
        int startDay,
        int endMonth,
        int endDay
    )
    {
        // Both ends are checked against a leap-year calendar, so (2, 29) is accepted as a
        // boundary.
        ValidateMonthDay(startMonth, startDay, nameof(startMonth), nameof(startDay));
        ValidateMonthDay(endMonth, endDay, nameof(endMonth), nameof(endDay));

        var start = new MonthDay(startMonth, startDay);
        var end = new MonthDay(endMonth, endDay);
        var current = new MonthDay(date.Month, date.Day);

        // Equal start and end form a one-day period, not a full year.
        if (start.CompareTo(end) <= 0)
        {
            // Same-year range: start ≤ current ≤ end.
            return current.CompareTo(start) >= 0 && current.CompareTo(end) <= 0;
        }

        // Wraps year boundary: current ≥ start OR current ≤ end.
        return current.CompareTo(start) >= 0 || current.CompareTo(end) <= 0;
    }

    /// <summary>
    /// Returns the next occurrence of <paramref name="startMonth"/>/<paramref
    /// name="startDay"/> on or after <paramref name="referenceDate"/>.
    /// If the start of the current year has already passed, the corresponding
    /// date in the following year is returned.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="startMonth"/> or <paramref name="startDay"/> are
    /// outside valid ranges.
    /// </exception>
    public static DateOnly GetNextPeriodStart(
        DateOnly referenceDate,
        int startMonth,
        int startDay
    )
    {
        ValidateMonthDay(startMonth, startDay, nameof(startMonth), nameof(startDay));

        // A February 29 start in a non-leap year clamps to February 28, so the "on or after"
        // result can be a day early.
        var candidateThisYear = SafeDate(referenceDate.Year, startMonth, startDay);

        // A reference date equal to the start counts as the next start, not as the one a year
        // later.
        if (candidateThisYear >= referenceDate)
        {
            return candidateThisYear;
        }

        return SafeDate(referenceDate.Year + 1, startMonth, startDay);
    }

    /// <summary>
    /// Returns the next occurrence of <paramref name="endMonth"/>/<paramref
    /// name="endDay"/> on or after <paramref name="referenceDate"/>.
    /// If the end of the current year has already passed, the corresponding
    /// date in the following year is returned.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="endMonth"/> or <paramref name="endDay"/> are outside
    /// valid ranges.
    /// </exception>
    public static DateOnly GetNextPeriodEnd(DateOnly referenceDate, int endMonth, int endDay)
    {
        ValidateMonthDay(endMonth, endDay, nameof(endMonth), nameof(endDay));

        // The same clamping and same-day rule apply as for the period start.
        var candidateThisYear = SafeDate(referenceDate.Year, endMonth, endDay);

        if (candidateThisYear >= referenceDate)
        {
            return candidateThisYear;
        }

        return SafeDate(referenceDate.Year + 1, endMonth, endDay);
    }

    private static void ValidateMonthDay(int month, int day, string monthParam, string dayParam)
    {
        if (month is < 1 or > 12)
        {
            throw new ArgumentOutOfRangeException(
                monthParam,
                month,
                "Month must be between 1 and 12."
            );
        }

        // Use 2024 (leap year) so February 29 is a valid day value.
        var maxDay = DateTime.DaysInMonth(2024, month);
        // Example: month 2 allows days 1 to 29, and month 4 allows days 1 to 30.
        if (day is < 1 || day > maxDay)
        {
            throw new ArgumentOutOfRangeException(
                dayParam,
                day,
                $"Day must be between 1 and {maxDay} for month {month}."
            );
        }
    }

    /// <summary>
    /// Constructs a <see cref="DateOnly"/> for the given year/month/day,
    /// clamping to the last valid day of that month when the day exceeds the
    /// month's day count (e.g. Feb 29 in a non-leap year → Feb 28).
    /// </summary>
    private static DateOnly SafeDate(int year, int month, int day)
    {
        var maxDay = DateTime.DaysInMonth(year, month);
        // Example: SafeDate(2023, 2, 29) gives 2023-02-28, while SafeDate(2024, 2, 29) stays
        // February 29.
        return new DateOnly(year, month, Math.Min(day, maxDay));
    }

    private readonly record struct MonthDay(int Month, int Day) : IComparable<MonthDay>
    {
        public int CompareTo(MonthDay other)
        {
            var monthCmp = Month.CompareTo(other.Month);
            // The order is month first, then day, with the year ignored, so Jan 1 sorts before Dec
            // 31 in any year.
            return monthCmp != 0 ? monthCmp : Day.CompareTo(other.Day);
        }
    }
}
