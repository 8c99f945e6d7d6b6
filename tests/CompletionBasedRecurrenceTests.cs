using TaskWarden.Core.Recurrence;

namespace Core.Tests;

public class CompletionBasedRecurrenceTests
{
    private static DateTimeOffset At(string iso) => DateTimeOffset.Parse(iso);

    [Theory]
    [InlineData("FREQ=DAILY;INTERVAL=3", "2026-01-17T18:30:00+01:00")]
    [InlineData("RRULE:FREQ=WEEKLY;COUNT=2", "2026-01-21T18:30:00+01:00")]
    [InlineData("FREQ=MONTHLY;INTERVAL=2", "2026-03-14T18:30:00+01:00")]
    [InlineData("FREQ=YEARLY", "2027-01-14T18:30:00+01:00")]
    public void GetNextFromCompletion_AddsTheIntervalToTheCompletionTime(string rrule, string expected)
    {
        // Completion is Wed Jan 14 18:30. The next date counts from that moment, and COUNT is
        // ignored. For example, INTERVAL=2 monthly gives Mar 14.
        var next = CompletionBasedRecurrence.GetNextFromCompletion(At("2026-01-14T18:30:00+01:00"), rrule);

        Assert.Equal(At(expected), next);
        // The result keeps the completion's offset.
        Assert.Equal(TimeSpan.FromHours(1), next!.Value.Offset);
    }

    [Fact]
    public void GetNextFromCompletion_BusinessDaysOnly_MovesPastWeekendAndHolidayKeepingTheTimeOrGivesNullWithNoBusinessDay()
    {
        var friday = At("2026-01-16T23:30:00+01:00");

        // A daily step from Friday would land on Saturday. With business days only it moves to
        // Monday at the same 23:30.
        Assert.Equal(At("2026-01-19T23:30:00+01:00"), CompletionBasedRecurrence.GetNextFromCompletion(friday, "FREQ=DAILY", businessDaysOnly: true));
        Assert.Equal(At("2026-01-20T23:30:00+01:00"), CompletionBasedRecurrence.GetNextFromCompletion(
            friday, "FREQ=DAILY", businessDaysOnly: true, new HashSet<DateOnly> { new(2026, 1, 19) }));
        Assert.Equal(At("2026-01-17T23:30:00+01:00"), CompletionBasedRecurrence.GetNextFromCompletion(friday, "FREQ=DAILY"));

        // When no business day can be found, this gives null instead of throwing as
        // BusinessDayCalculator does.
        var everyDay = Enumerable.Range(0, 800).Select(i => new DateOnly(2026, 1, 1).AddDays(i)).ToHashSet();
        Assert.Null(CompletionBasedRecurrence.GetNextFromCompletion(friday, "FREQ=DAILY", businessDaysOnly: true, everyDay));
    }

    /// <summary>
    /// Null comes back for a missing or unsupported FREQ, a zero interval, a completion at the
    /// minimum DateTimeOffset, and a year step past the maximum.
    /// </summary>
    [Theory]
    [InlineData("", "2026-01-14T18:30:00+01:00")]
    [InlineData("FREQ=HOURLY", "2026-01-14T18:30:00+01:00")]
    [InlineData("FREQ=DAILY;INTERVAL=0", "2026-01-14T18:30:00+01:00")]
    [InlineData("INTERVAL=2", "2026-01-14T18:30:00+01:00")]
    [InlineData("FREQ=DAILY", "0001-01-01T00:00:00+00:00")]
    [InlineData("FREQ=YEARLY", "9999-12-30T00:00:00+00:00")]
    public void GetNextFromCompletion_ReturnsNullForNoRuleNoCompletionOrOverflow(string rrule, string completedAt)
    {
        Assert.Null(CompletionBasedRecurrence.GetNextFromCompletion(At(completedAt), rrule));
    }
}
