// A caller's view of the library: a weekly schedule with one skipped and one extra date,
// its text, a business-day offset over a holiday, and an action's display text.
using TaskWarden.Core.Alarm;
using TaskWarden.Core.Recurrence;
using TaskWarden.Core.UI.Helpers;

var est = TimeSpan.FromHours(-5);
var seriesStart = new DateTimeOffset(2026, 1, 5, 9, 0, 0, est); // a Monday
var spec = new RecurrenceSpec
{
    RRule = "RRULE:FREQ=WEEKLY;BYDAY=MO,WE",
    ExDates = [new DateTimeOffset(2026, 1, 14, 9, 0, 0, est)],
    RDates = [new DateTimeOffset(2026, 1, 16, 14, 0, 0, est)],
};

var occurrences = new RecurrenceEngine().GetOccurrences(
    spec, seriesStart, "America/New_York", seriesStart, new DateTimeOffset(2026, 1, 22, 0, 0, 0, est));

Console.WriteLine($"{spec.RRule} ({RRuleHelper.ToHumanReadable(spec.RRule)}), without Jan 14, plus Jan 16:");
foreach (var occurrence in occurrences)
{
    Console.WriteLine($"  {occurrence:ddd yyyy-MM-dd HH:mm zzz}");
}

var friday = new DateOnly(2026, 1, 16);
var holidays = new HashSet<DateOnly> { new(2026, 1, 19) };
Console.WriteLine($"2 business days after {friday:ddd yyyy-MM-dd}, Monday a holiday: " +
                  $"{BusinessDayCalculator.AddBusinessDays(friday, 2, holidays):ddd yyyy-MM-dd}");

Console.WriteLine($"{AlarmAction.SNOOZE_TEN_MIN} is shown as \"{AlarmActionHelpers.GetEnumDisplayValue(AlarmAction.SNOOZE_TEN_MIN)}\"");
