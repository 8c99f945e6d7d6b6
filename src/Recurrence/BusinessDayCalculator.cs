using System;
using System.Collections.Generic;

namespace TaskWarden.Core.Recurrence;

/// <summary>
/// Calculates business-day offsets, accounting for weekends and optional
/// holiday calendars.
/// </summary>
/// <remarks>
/// <para>
/// The default weekend policy treats Saturday and Sunday as non-business days.
/// Pass a non-null <paramref name="holidays"/> set to exclude specific dates
/// from consideration as business days (e.g. national holidays).
/// </para>
/// <para>
/// All dates are plain <see cref="DateOnly"/> values; time-zone offsets do not
/// affect the result because the calculator works at whole-day granularity.
/// </para>
/// </remarks>
public static class BusinessDayCalculator
{
    /// <summary>
    /// Maximum number of consecutive non-business candidate days scanned by the
    /// single-pass APIs (<see cref="NextBusinessDay"/>, <see cref="PreviousBusinessDay"/>,
    /// <see cref="AddBusinessDays"/>). A calendar supplying this many consecutive
    /// non-business days indicates a misconfigured holiday set and triggers an
    /// <see cref="InvalidOperationException"/>.
    /// </summary>
    private const int MaxScanDays = 750;

    /// <summary>
    /// Returns <c>true</c> when <paramref name="date"/> is a business day
    /// (not Saturday, Sunday, or a date present in <paramref name="holidays"/>).
    /// </summary>
    /// <param name="date">The calendar date to evaluate.</param>
    /// <param name="holidays">
    /// Optional set of holiday dates to exclude. <c>null</c> means no holidays.
    /// </param>
    public static bool IsBusinessDay(DateOnly date, IReadOnlySet<DateOnly>? holidays = null)
    {
        var dayOfWeek = date.DayOfWeek;
        // The weekend is fixed to Saturday and Sunday; the holiday set cannot make either of them
        // a business day.
        if (dayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday)
        {
            return false;
        }

        if (holidays is not null && holidays.Contains(date))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the first business day on or after <paramref name="date"/>.
    /// If <paramref name="date"/> is already a business day it is returned unchanged.
    /// </summary>
    /// <param name="date">The starting calendar date.</param>
    /// <param name="holidays">
    /// Optional set of holiday dates to exclude. <c>null</c> means no holidays.
    /// </param>
    /// <exception cref="InvalidOperationException">
    /// Thrown when no business day is found within <see cref="MaxScanDays"/> days —
    /// indicates a misconfigured holiday set.
    /// </exception>
    public static DateOnly NextBusinessDay(
        DateOnly date,
        IReadOnlySet<DateOnly>? holidays = null
    )
    {
        // The check runs MaxScanDays + 1 times, so the start date plus up to 750 following days
        // are examined before throwing.
        for (var i = 0; i <= MaxScanDays; i++)
        {
            if (IsBusinessDay(date, holidays))
            {
                return date;
            }

            date = date.AddDays(1);
        }

        throw new InvalidOperationException(
            $"No business day found within {MaxScanDays} days on or after the given date. "
                + "Check the supplied holiday set."
        );
    }

    /// <summary>
    /// Returns the first business day on or before <paramref name="date"/>.
    /// If <paramref name="date"/> is already a business day it is returned unchanged.
    /// </summary>
    /// <param name="date">The starting calendar date.</param>
    /// <param name="holidays">
    /// Optional set of holiday dates to exclude. <c>null</c> means no holidays.
    /// </param>
    /// <exception cref="InvalidOperationException">
    /// Thrown when no business day is found within <see cref="MaxScanDays"/> days.
    /// </exception>
    public static DateOnly PreviousBusinessDay(
        DateOnly date,
        IReadOnlySet<DateOnly>? holidays = null
    )
    {
        // This mirrors NextBusinessDay going backward, with the same 751-date bound including the
        // start date.
        for (var i = 0; i <= MaxScanDays; i++)
        {
            if (IsBusinessDay(date, holidays))
            {
                return date;
            }

            date = date.AddDays(-1);
        }

        throw new InvalidOperationException(
            $"No business day found within {MaxScanDays} days on or before the given date. "
                + "Check the supplied holiday set."
        );
    }

    /// <summary>
    /// Advances <paramref name="startDate"/> by <paramref name="businessDays"/>
    /// business-day steps, skipping weekends and optional holidays.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Positive values advance forward (into the future); negative values advance
    /// backward (into the past). Zero returns the next business day on or after
    /// <paramref name="startDate"/> (equivalent to calling
    /// <see cref="NextBusinessDay"/>).
    /// </para>
    /// </remarks>
    /// <param name="startDate">The starting calendar date.</param>
    /// <param name="businessDays">
    /// Number of business days to advance. May be negative.
    /// </param>
    /// <param name="holidays">
    /// Optional set of holiday dates to exclude. <c>null</c> means no holidays.
    /// </param>
    /// <exception cref="InvalidOperationException">
    /// Thrown when no business day is found within <see cref="MaxScanDays"/>
    /// consecutive candidate days — indicates a misconfigured holiday set.
    /// </exception>
    public static DateOnly AddBusinessDays(
        DateOnly startDate,
        int businessDays,
        IReadOnlySet<DateOnly>? holidays = null
    )
    {
        // Zero does not mean "return startDate": a Saturday start with zero gives the following
        // Monday.
        if (businessDays == 0)
        {
            return NextBusinessDay(startDate, holidays);
        }

        // The start date never counts as a step; the first candidate is always one day away, so +1
        // from Friday gives Monday.
        var step = businessDays > 0 ? 1 : -1;
        var remaining = Math.Abs(businessDays);
        var current = startDate;

        var consecutiveNonBusiness = 0;
        while (remaining > 0)
        {
            current = current.AddDays(step);
            if (IsBusinessDay(current, holidays))
            {
                remaining--;
                // The scan limit applies per gap between business days, not to the total walk, so
                // large offsets never hit it while weekdays keep appearing.
                consecutiveNonBusiness = 0;
            }
            else
            {
                consecutiveNonBusiness++;
                // The throw happens on the 751st non-business day in a row.
                if (consecutiveNonBusiness > MaxScanDays)
                {
                    throw new InvalidOperationException(
                        $"No business day found within {MaxScanDays} consecutive days while adding "
                            + "business days. Check the supplied holiday set."
                    );
                }
            }
        }

        return current;
    }

    /// <summary>
    /// Returns the first business day of the specified month.
    /// If the 1st of that month is already a business day it is returned as-is.
    /// </summary>
    /// <param name="year">Four-digit year.</param>
    /// <param name="month">Month number (1–12).</param>
    /// <param name="holidays">
    /// Optional set of holiday dates to exclude. <c>null</c> means no holidays.
    /// </param>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="month"/> is outside the range 1–12.
    /// </exception>
    public static DateOnly FirstBusinessDayOfMonth(
        int year,
        int month,
        IReadOnlySet<DateOnly>? holidays = null
    )
    {
        ValidateMonth(month);
        var candidate = new DateOnly(year, month, 1);
        // The scan stays within the month, so an all-holiday month throws rather than spilling
        // into the next one.
        var daysInMonth = DateTime.DaysInMonth(year, month);

        for (var day = 1; day <= daysInMonth; day++)
        {
            if (IsBusinessDay(candidate, holidays))
            {
                return candidate;
            }

            candidate = candidate.AddDays(1);
        }

        throw new InvalidOperationException(
            $"{year}-{month:00} contains no business day. Check the supplied holiday set."
        );
    }

    /// <summary>
    /// Returns the last business day of the specified month, scanning backward
    /// from the last calendar day.
    /// </summary>
    /// <param name="year">Four-digit year.</param>
    /// <param name="month">Month number (1–12).</param>
    /// <param name="holidays">
    /// Optional set of holiday dates to exclude. <c>null</c> means no holidays.
    /// </param>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="month"/> is outside the range 1–12.
    /// </exception>
    public static DateOnly LastBusinessDayOfMonth(
        int year,
        int month,
        IReadOnlySet<DateOnly>? holidays = null
    )
    {
        ValidateMonth(month);
        var daysInMonth = DateTime.DaysInMonth(year, month);
        // Starting at DaysInMonth handles the 28-to-31 day range, including February 29 in leap
        // years.
        var candidate = new DateOnly(year, month, daysInMonth);

        for (var day = daysInMonth; day >= 1; day--)
        {
            if (IsBusinessDay(candidate, holidays))
            {
                return candidate;
            }

            candidate = candidate.AddDays(-1);
        }

        throw new InvalidOperationException(
            $"{year}-{month:00} contains no business day. Check the supplied holiday set."
        );
    }

    private static void ValidateMonth(int month)
    {
        // Year is not checked here; an out-of-range year surfaces from the DateOnly or DaysInMonth
        // call instead.
        if (month is < 1 or > 12)
        {
            throw new ArgumentOutOfRangeException(
                nameof(month),
                month,
                "Month must be between 1 and 12."
            );
        }
    }
}
