/*
 * Checks NamedPeriodEvaluator, which works with month-and-day ranges that ignore the year. It
 * covers membership, ranges that wrap past the year end, and February 29. It also checks the next
 * start or end on or after a reference date, and which argument is named when a bound is invalid.
 */
using TaskWarden.Core.Recurrence;

namespace Core.Tests;

public class NamedPeriodEvaluatorTests
{
    /// <summary>
    /// Apr 15 to Jan 14 wraps the year end, so Dec 25 and Jan 14 fall inside while Apr 14 does not.
    /// Both ends are inclusive, so May 31 is inside and Jun 1 is outside. Jul 4 to Jul 4 is a
    /// single day.
    /// </summary>
    [Theory]
    [InlineData("2026-04-10", 3, 1, 5, 31, true)]
    [InlineData("2026-05-31", 3, 1, 5, 31, true)]
    [InlineData("2026-06-01", 3, 1, 5, 31, false)]
    [InlineData("2026-12-25", 4, 15, 1, 14, true)]
    [InlineData("2027-01-14", 4, 15, 1, 14, true)]
    [InlineData("2026-04-14", 4, 15, 1, 14, false)]
    [InlineData("2024-02-29", 2, 1, 2, 29, true)]
    [InlineData("2026-07-05", 7, 4, 7, 4, false)]
    public void IsInPeriod_ComparesMonthAndDayIgnoringTheYear(string date, int startMonth, int startDay, int endMonth, int endDay, bool expected)
    {
        Assert.Equal(expected, NamedPeriodEvaluator.IsInPeriod(DateOnly.Parse(date), startMonth, startDay, endMonth, endDay));
    }

    /// <summary>
    /// A reference on the date itself is returned unchanged. For Feb 29, a non-leap year gives Feb
    /// 28: from 2026-03-01 the answer is 2027-02-28, but from 2027-03-01 it is the leap day
    /// 2028-02-29.
    /// </summary>
    [Theory]
    [InlineData("2026-04-15", 4, 15, "2026-04-15")]
    [InlineData("2026-04-16", 4, 15, "2027-04-15")]
    [InlineData("2026-03-01", 2, 29, "2027-02-28")]
    [InlineData("2027-03-01", 2, 29, "2028-02-29")]
    public void GetNextPeriodStartAndEnd_ReturnTheNextDateOnOrAfterTheReference(string reference, int month, int day, string expected)
    {
        Assert.Equal(DateOnly.Parse(expected), NamedPeriodEvaluator.GetNextPeriodStart(DateOnly.Parse(reference), month, day));
        Assert.Equal(DateOnly.Parse(expected), NamedPeriodEvaluator.GetNextPeriodEnd(DateOnly.Parse(reference), month, day));
    }

    /// <summary>
    /// Each row breaks one bound. April 31 and February 30 are rejected while February 29 passes,
    /// and the exception's ParamName names the broken argument.
    /// </summary>
    [Theory]
    [InlineData(0, 1, 1, 1, "startMonth")]
    [InlineData(4, 31, 1, 1, "startDay")]
    [InlineData(1, 1, 13, 1, "endMonth")]
    [InlineData(1, 1, 2, 30, "endDay")]
    public void IsInPeriod_RejectsABadMonthOrDay(int startMonth, int startDay, int endMonth, int endDay, string paramName)
    {
        var ex = Assert.Throws<ArgumentOutOfRangeException>(() =>
            NamedPeriodEvaluator.IsInPeriod(new DateOnly(2026, 1, 1), startMonth, startDay, endMonth, endDay));

        Assert.Equal(paramName, ex.ParamName);
    }
}
