/*
 * Checks RecurrenceEngine expanding a RecurrenceSpec within a time window and finding the next
 * occurrence after an instant. Each spec anchors on a Monday 09:00 series start in New York. The
 * cases cover rule limits, RDATE merging, EXDATE removal, window bounds and zone fallback.
 */
using TaskWarden.Core.Recurrence;

namespace Core.Tests;

public class RecurrenceEngineTests
{
    /// <summary>
    /// All windows and expected values use a fixed -05:00 offset, which matches New York in
    /// January.
    /// </summary>
    private const string Zone = "America/New_York";
    private static readonly TimeSpan Est = TimeSpan.FromHours(-5);

    // Monday, 2026-01-05 09:00 EST.
    private static readonly DateTimeOffset SeriesStart = new(2026, 1, 5, 9, 0, 0, Est);

    private readonly RecurrenceEngine _engine = new();

    private static DateTimeOffset At(string iso) => DateTimeOffset.Parse(iso);

    /// <summary>
    /// Reduces occurrences to a comma-separated list of dates, so the time of day is checked on its
    /// own afterwards.
    /// </summary>
    private static string Days(IEnumerable<DateTimeOffset> occurrences) =>
        string.Join(",", occurrences.Select(d => d.ToString("yyyy-MM-dd")));

    /// <summary>
    /// A window that opens before the series start still begins at the series start. COUNT counts
    /// from the series start, so a window from Jan 6 sees only 2 of 3 occurrences. UNTIL 23:59:59Z
    /// on Jan 7 keeps Jan 7 09:00 EST, which is 14:00Z. Monthly from Jan 31 lands on each month's
    /// last day, and HOURLY yields nothing.
    /// </summary>
    [Theory]
    [InlineData("FREQ=DAILY;INTERVAL=2", "2026-01-05", "2026-01-12", "2026-01-05,2026-01-07,2026-01-09,2026-01-11")]
    [InlineData("RRULE:FREQ=WEEKLY", "2026-01-01", "2026-01-20", "2026-01-05,2026-01-12,2026-01-19")]
    [InlineData("FREQ=WEEKLY;BYDAY=MO,WE;INTERVAL=2", "2026-01-05", "2026-02-01", "2026-01-05,2026-01-07,2026-01-19,2026-01-21")]
    [InlineData("FREQ=WEEKLY;BYDAY=TU,TH", "2026-01-05", "2026-01-16", "2026-01-06,2026-01-08,2026-01-13,2026-01-15")]
    [InlineData("FREQ=MONTHLY;COUNT=3", "2026-01-01", "2026-12-31", "2026-01-05,2026-02-05,2026-03-05")]
    [InlineData("FREQ=YEARLY", "2026-01-01", "2029-01-01", "2026-01-05,2027-01-05,2028-01-05")]
    [InlineData("FREQ=DAILY;UNTIL=20260107T235959Z", "2026-01-01", "2026-01-31", "2026-01-05,2026-01-06,2026-01-07")]
    [InlineData("FREQ=DAILY;COUNT=3", "2026-01-06", "2026-01-31", "2026-01-06,2026-01-07")]
    [InlineData("FREQ=DAILY", "2027-01-05", "2027-01-07", "2027-01-05,2027-01-06")]
    [InlineData("FREQ=HOURLY", "2026-01-01", "2026-01-31", "")]
    [InlineData("FREQ=DAILY;BYDAY=MO,FR;COUNT=3", "2026-01-09", "2026-01-31", "2026-01-09,2026-01-12")]
    [InlineData("FREQ=WEEKLY;BYDAY=SA,SU;INTERVAL=2", "2026-01-05", "2026-02-01", "2026-01-10,2026-01-11,2026-01-24,2026-01-25")]
    [InlineData("FREQ=MONTHLY", "2026-01-01", "2026-06-01", "2026-01-31,2026-02-28,2026-03-31,2026-04-30,2026-05-31", "2026-01-31T09:00:00-05:00")]
    public void GetOccurrences_ExpandsTheRuleWithinTheWindow(string rrule, string from, string to, string expected, string? start = null)
    {
        var occurrences = _engine.GetOccurrences(
            new RecurrenceSpec { RRule = rrule }, start is null ? SeriesStart : At(start), Zone,
            new DateTimeOffset(DateTime.Parse(from), Est), new DateTimeOffset(DateTime.Parse(to), Est));

        Assert.Equal(expected, Days(occurrences));
        // Every expanded occurrence keeps the series' 09:00 local time.
        Assert.All(occurrences, d => Assert.Equal(new TimeSpan(9, 0, 0), d.TimeOfDay));
    }

    [Fact]
    public void GetOccurrences_MergesRDatesOnceAndRemovesExDatesWhichStillCountTowardCount()
    {
        // The rule gives Jan 5, 6 and 7. The RDATE Jan 6 14:00Z is the same instant as Jan 6 09:00
        // EST, so it appears once. The excluded Jan 7 still uses up COUNT=3, so no Jan 8 follows.
        // Jan 25 is added and then removed by the matching EXDATE, and Mar 1 lies outside the
        // window, leaving Jan 5, Jan 6 and Jan 20 12:00.
        var spec = new RecurrenceSpec
        {
            RRule = "FREQ=DAILY;COUNT=3",
            // The first RDATE is the rule's Jan 6 occurrence written in UTC.
            RDates = [At("2026-01-06T14:00:00Z"), At("2026-01-20T12:00:00-05:00"), At("2026-01-25T12:00:00-05:00"), At("2026-03-01T12:00:00-05:00")],
            ExDates = [At("2026-01-07T09:00:00-05:00"), At("2026-01-25T12:00:00-05:00")],
        };

        var occurrences = _engine.GetOccurrences(spec, SeriesStart, Zone, At("2026-01-01T00:00:00-05:00"), At("2026-02-01T00:00:00-05:00"));

        Assert.Equal([At("2026-01-05T09:00:00-05:00"), At("2026-01-06T09:00:00-05:00"), At("2026-01-20T12:00:00-05:00")], occurrences);
    }

    [Fact]
    public void GetOccurrences_KeepsRangeStartAndLeavesOutRangeEnd()
    {
        // The window end is exclusive: Jan 8 09:00 is dropped from the rule and the RDATE equal to
        // it is also dropped, while the start instant is kept.
        var rangeEnd = SeriesStart.AddDays(3);

        var fromRule = _engine.GetOccurrences(new RecurrenceSpec { RRule = "FREQ=DAILY" }, SeriesStart, Zone, SeriesStart, rangeEnd);
        var fromRDates = _engine.GetOccurrences(new RecurrenceSpec { RDates = [SeriesStart, rangeEnd] }, SeriesStart, Zone, SeriesStart, rangeEnd);

        Assert.Equal("2026-01-05,2026-01-06,2026-01-07", Days(fromRule));
        Assert.Equal([SeriesStart], fromRDates);
    }

    /// <summary>
    /// The after instant is exclusive. Monthly after Jan 31 gives Feb 5 because it keeps the
    /// start's day. BYDAY=FR from a Monday start gives Jan 9, and COUNT, UNTIL or HOURLY leave no
    /// next occurrence.
    /// </summary>
    [Theory]
    [InlineData("FREQ=DAILY", "2026-01-06T09:00:00-05:00", "2026-01-07T09:00:00-05:00")]
    [InlineData("FREQ=DAILY", "2027-01-05T09:00:00-05:00", "2027-01-06T09:00:00-05:00")]
    [InlineData("FREQ=MONTHLY", "2026-01-31T00:00:00-05:00", "2026-02-05T09:00:00-05:00")]
    [InlineData("FREQ=WEEKLY;BYDAY=FR", "2026-01-01T00:00:00-05:00", "2026-01-09T09:00:00-05:00")]
    [InlineData("FREQ=DAILY;BYDAY=MO,FR", "2026-01-05T09:00:00-05:00", "2026-01-09T09:00:00-05:00")]
    [InlineData("FREQ=DAILY;COUNT=2", "2026-01-06T09:00:00-05:00", null)]
    [InlineData("FREQ=DAILY;UNTIL=20260106T235959Z", "2026-01-06T09:00:00-05:00", null)]
    [InlineData("FREQ=HOURLY", "2026-01-01T00:00:00-05:00", null)]
    public void GetNextOccurrence_ReturnsTheFirstRuleOccurrenceStrictlyAfter(string rrule, string after, string? expected)
    {
        var next = _engine.GetNextOccurrence(new RecurrenceSpec { RRule = rrule }, SeriesStart, Zone, At(after));

        Assert.Equal(expected is null ? null : At(expected), next);
    }

    /// <summary>
    /// The RDATEs are listed out of order. After the start, Jan 6 is excluded, so Jan 7 12:00 comes
    /// before the rule's Jan 12, which is excluded anyway. After Jan 7, the next rule date left is
    /// Jan 19. Without the rule and EXDATEs, the earliest RDATE, Jan 6, wins.
    /// </summary>
    [Fact]
    public void GetNextOccurrence_PrefersAnEarlierRDateAndSkipsExDates()
    {
        var spec = new RecurrenceSpec
        {
            RRule = "FREQ=WEEKLY",
            RDates = [At("2026-01-07T12:00:00-05:00"), At("2026-01-06T12:00:00-05:00")],
            ExDates = [At("2026-01-06T12:00:00-05:00"), At("2026-01-12T09:00:00-05:00")],
        };

        Assert.Equal(At("2026-01-07T12:00:00-05:00"), _engine.GetNextOccurrence(spec, SeriesStart, Zone, SeriesStart));
        Assert.Equal(At("2026-01-19T09:00:00-05:00"), _engine.GetNextOccurrence(spec, SeriesStart, Zone, At("2026-01-07T12:00:00-05:00")));
        Assert.Equal(At("2026-01-06T12:00:00-05:00"), _engine.GetNextOccurrence(
            new RecurrenceSpec { RDates = spec.RDates }, SeriesStart, Zone, SeriesStart));
    }

    /// <summary>
    /// An unrecognised zone id does not throw; the daily rule still gives one day later at the same
    /// offset.
    /// </summary>
    [Fact]
    public void GetNextOccurrence_WithAnUnknownTimeZoneIdStillAnswers()
    {
        Assert.Equal(SeriesStart.AddDays(1), _engine.GetNextOccurrence(
            new RecurrenceSpec { RRule = "FREQ=DAILY" }, SeriesStart, "Nowhere/Unknown", SeriesStart));
    }

    /// <summary>
    /// Both entry points reject a null spec with ArgumentNullException.
    /// </summary>
    [Fact]
    public void NullSpec_Throws()
    {
        Assert.Throws<ArgumentNullException>(() => _engine.GetNextOccurrence(null!, SeriesStart, Zone, SeriesStart));
        Assert.Throws<ArgumentNullException>(() => _engine.GetOccurrences(null!, SeriesStart, Zone, SeriesStart, SeriesStart));
    }
}
