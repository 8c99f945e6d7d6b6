/*
 * Checks RRuleHelper, which turns a rule string into a next due date after the current time or
 * into short English text. It covers catching up from old starts, COUNT and UNTIL limits, rules it
 * cannot use, and the text output.
 */
using TaskWarden.Core.Recurrence;

namespace Core.Tests;

public class RRuleHelperTests
{
    /// <summary>
    /// The rules are read regardless of case and with or without the RRULE: prefix. The monthly row
    /// starting Jan 31 shows occurrences are taken from the start each time, so month-end clamping
    /// does not build up.
    /// </summary>
    [Theory]
    [InlineData("FREQ=DAILY", 0, 1)]
    [InlineData("FREQ=WEEKLY;INTERVAL=2", 0, 14)]
    [InlineData("RRULE:FREQ=MONTHLY", 1, 0)]
    [InlineData("freq=yearly;interval=3", 36, 0)]
    [InlineData("FREQ=MONTHLY", 1, 0, "2001-01-31T07:30:00+02:00")]
    public void GetNextDueDate_FromALongPastStart_CatchesUpToTheFirstOccurrenceAfterNow(string rrule, int months, int days, string startText = "2001-03-10T07:30:00+02:00")
    {
        var start = DateTimeOffset.Parse(startText);
        var now = DateTimeOffset.UtcNow;

        var next = RRuleHelper.GetNextDueDate(rrule, start);

        var expected = start;
        // The kth occurrence is computed as start plus k steps from the original start, stopping
        // at the first one after now.
        for (var k = 1; expected <= now; k++)
        {
            expected = start.AddMonths(months * k).AddDays(days * k);
        }

        Assert.Equal(expected, next);
    }

    /// <summary>
    /// A start in the future is itself occurrence zero, so the answer is one interval later, not
    /// the start.
    /// </summary>
    [Fact]
    public void GetNextDueDate_TreatsAFutureStartAsOccurrenceZero()
    {
        var start = DateTimeOffset.UtcNow.AddDays(10);

        Assert.Equal(start.AddDays(1), RRuleHelper.GetNextDueDate("FREQ=DAILY", start));
    }

    /// <summary>
    /// COUNT=5 begun 10 days ago is already used up, and COUNT=1 with a future start has only the
    /// start, so neither has a next date. UNTIL accepts both compact and dashed dates. HOURLY, a
    /// zero interval, non-numeric values, a missing FREQ and empty input all give null.
    /// </summary>
    [Theory]
    [InlineData("FREQ=DAILY;COUNT=5", 10, false)]
    [InlineData("FREQ=DAILY;COUNT=20", 10, true)]
    [InlineData("FREQ=DAILY;COUNT=1", -10, false)]
    [InlineData("FREQ=DAILY;UNTIL=20200101", 4000, false)]
    [InlineData("FREQ=DAILY;UNTIL=2099-12-31", 10, true)]
    [InlineData("FREQ=HOURLY", 10, false)]
    [InlineData("FREQ=DAILY;INTERVAL=0", 10, false)]
    [InlineData("FREQ=DAILY;COUNT=many", 10, false)]
    [InlineData("FREQ=DAILY;UNTIL=soon", 10, false)]
    [InlineData("INTERVAL=2", 10, false)]
    [InlineData("", 10, false)]
    public void GetNextDueDate_EndsWithCountOrUntilAndRejectsUnusableRules(string rrule, int daysAgo, bool hasNext)
    {
        var next = RRuleHelper.GetNextDueDate(rrule, DateTimeOffset.UtcNow.AddDays(-daysAgo));

        Assert.Equal(hasNext, next.HasValue);
        if (hasNext)
        {
            // A one-second margin allows for the clock moving between the call and this check.
            Assert.True(next > DateTimeOffset.UtcNow.AddSeconds(-1));
        }
    }

    /// <summary>
    /// COUNT leaves no trace in the text. A missing FREQ reads "No schedule", while a bad interval,
    /// UNTIL or frequency reads "Unsupported schedule".
    /// </summary>
    [Theory]
    [InlineData("FREQ=DAILY", "Every day")]
    [InlineData("RRULE:FREQ=WEEKLY;INTERVAL=3", "Every 3 weeks")]
    [InlineData("FREQ=MONTHLY;COUNT=4", "Every month")]
    [InlineData("FREQ=YEARLY;INTERVAL=2", "Every 2 years")]
    [InlineData("", "No schedule")]
    [InlineData("INTERVAL=2", "No schedule")]
    [InlineData("FREQ=HOURLY", "Unsupported schedule")]
    [InlineData("FREQ=DAILY;INTERVAL=-1", "Unsupported schedule")]
    [InlineData("FREQ=DAILY;UNTIL=soon", "Unsupported schedule")]
    public void ToHumanReadable_DescribesFrequencyAndInterval(string rrule, string expected)
    {
        Assert.Equal(expected, RRuleHelper.ToHumanReadable(rrule));
    }
}
