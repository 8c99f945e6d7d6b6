/*
 * Exercises BusinessDayCalculator around one weekend followed by a Monday holiday. It covers the
 * day test, the next and previous search, signed offsets, and the first and last business day of a
 * month. It also checks errors for bad months and for calendars where every day is a holiday.
 */
using TaskWarden.Core.Recurrence;

namespace Core.Tests;

public class BusinessDayCalculatorTests
{
    // Friday 2026-01-16, then a weekend and a holiday on Monday 2026-01-19.
    private static readonly DateOnly Friday = new(2026, 1, 16);
    /// <summary>
    /// Monday after the Friday, listed as the only holiday.
    /// </summary>
    private static readonly DateOnly Holiday = new(2026, 1, 19);
    /// <summary>
    /// First business day after the Friday once Saturday, Sunday and the holiday are skipped.
    /// </summary>
    private static readonly DateOnly Tuesday = new(2026, 1, 20);
    private static readonly HashSet<DateOnly> Holidays = [Holiday];

    [Theory]
    [InlineData("2026-01-16", true)]
    [InlineData("2026-01-17", false)]
    [InlineData("2026-01-19", false)]
    public void IsBusinessDay_ExcludesWeekendsAndHolidays(string date, bool expected)
    {
        Assert.Equal(expected, BusinessDayCalculator.IsBusinessDay(DateOnly.Parse(date), Holidays));
    }

    [Fact]
    public void NextAndPreviousBusinessDay_SkipWeekendAndHoliday()
    {
        // Starting on Saturday, the search passes Sunday and the holiday Monday to reach Tuesday.
        Assert.Equal(Tuesday, BusinessDayCalculator.NextBusinessDay(Friday.AddDays(1), Holidays));
        Assert.Equal(Friday, BusinessDayCalculator.PreviousBusinessDay(Holiday, Holidays));
        // A date that is already a business day is returned as is.
        Assert.Equal(Friday, BusinessDayCalculator.NextBusinessDay(Friday, Holidays));
        // Without the holiday set, Monday counts, so the result is Monday.
        Assert.Equal(Holiday, BusinessDayCalculator.NextBusinessDay(Friday.AddDays(1)));
    }

    /// <summary>
    /// Offset 0 from Saturday is expected to move forward to Tuesday rather than stay put. Offset
    /// -1 from Tuesday skips the holiday and the weekend back to Friday.
    /// </summary>
    [Theory]
    [InlineData("2026-01-16", 1, "2026-01-20")]
    [InlineData("2026-01-20", -1, "2026-01-16")]
    [InlineData("2026-01-17", 0, "2026-01-20")]
    public void AddBusinessDays_StepsOverNonBusinessDays(string start, int days, string expected)
    {
        Assert.Equal(DateOnly.Parse(expected), BusinessDayCalculator.AddBusinessDays(DateOnly.Parse(start), days, Holidays));
    }

    [Fact]
    public void FirstAndLastBusinessDayOfMonth_SkipWeekendsAndHolidays()
    {
        // February 2026 starts on a Sunday; January 2026 ends on a Saturday.
        Assert.Equal(new DateOnly(2026, 2, 2), BusinessDayCalculator.FirstBusinessDayOfMonth(2026, 2));
        // A holiday on Monday 2 February pushes the first business day to the 3rd.
        Assert.Equal(new DateOnly(2026, 2, 3), BusinessDayCalculator.FirstBusinessDayOfMonth(2026, 2, new HashSet<DateOnly> { new(2026, 2, 2) }));
        Assert.Equal(new DateOnly(2026, 1, 30), BusinessDayCalculator.LastBusinessDayOfMonth(2026, 1));
        Assert.Equal(new DateOnly(2026, 1, 29), BusinessDayCalculator.LastBusinessDayOfMonth(2026, 1, new HashSet<DateOnly> { new(2026, 1, 30) }));
    }

    [Fact]
    public void BadMonthAndAllHolidayCalendars_Throw()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => BusinessDayCalculator.FirstBusinessDayOfMonth(2026, 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => BusinessDayCalculator.LastBusinessDayOfMonth(2026, 13));

        // 1600 consecutive holidays, about 800 days on each side of the Friday. Each search can
        // only throw if it stops before leaving this span.
        var everyDay = Enumerable.Range(-800, 1600).Select(i => Friday.AddDays(i)).ToHashSet();
        Assert.Throws<InvalidOperationException>(() => BusinessDayCalculator.NextBusinessDay(Friday, everyDay));
        Assert.Throws<InvalidOperationException>(() => BusinessDayCalculator.PreviousBusinessDay(Friday, everyDay));
        Assert.Throws<InvalidOperationException>(() => BusinessDayCalculator.AddBusinessDays(Friday, 3, everyDay));
        Assert.Throws<InvalidOperationException>(() => BusinessDayCalculator.FirstBusinessDayOfMonth(2026, 1, everyDay));
        Assert.Throws<InvalidOperationException>(() => BusinessDayCalculator.LastBusinessDayOfMonth(2026, 1, everyDay));
    }
}
