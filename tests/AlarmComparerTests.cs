/*
 * Runs four AlarmComparer modes over pairs of TestAlarm instances that differ in a single field.
 * Each pair is checked for equality in both argument orders, and equal pairs must also hash alike.
 * Further facts cover time tolerance, how HashSet collapses alarms per mode, duplicate or null
 * categories, and null alarms.
 */
using TaskWarden.Core.Alarm;

namespace Core.Tests;

public class AlarmComparerTests
{
    /// <summary>
    /// Order matters: expected[i] in each InlineData row is paired with Modes[i], so the columns
    /// must follow Identity, ScheduleKey, DeepIgnoringVersion, DeepIncludingVersion.
    /// </summary>
    private static readonly AlarmComparer[] Modes =
    [
        AlarmComparer.Identity,
        AlarmComparer.ScheduleKey,
        AlarmComparer.DeepIgnoringVersion,
        AlarmComparer.DeepIncludingVersion,
    ];

    /// <summary>
    /// Starts from the shared defaults and changes only the named field, so any inequality comes
    /// from that field alone; an unknown name leaves the alarm unchanged.
    /// </summary>
    private static TestAlarm Changed(string field)
    {
        var a = new TestAlarm();
        switch (field)
        {
            case "Id": a.Id = "id-2"; break;
            case "Version": a.Version = "v2"; break;
            case "Name": a.Name = "Retro"; break;
            case "TimeZoneId": a.TimeZoneId = "Europe/Paris"; break;
            case "FireAt": a.FireAt = a.FireAt.AddMinutes(1); break;
            // 09:00 at -05:00 becomes 17:00 at +03:00, the same instant, which every mode is
            // expected to treat as equal.
            case "FireAtSameInstantOtherOffset": a.FireAt = a.FireAt.ToOffset(TimeSpan.FromHours(3)); break;
            case "NextFireAt": a.NextFireAt = a.NextFireAt.AddDays(1); break;
            case "RRule": a.Recurrence!.RRule = "FREQ=WEEKLY"; break;
            case "RDatesReordered": a.Recurrence!.RDates = a.Recurrence.RDates.Reverse().ToList(); break;
            case "CategoriesReordered": a.Categories = a.Categories!.Reverse().ToList(); break;
            case "CategoriesCase": a.Categories = ["Work", "daily"]; break;
            // The default Description is null, so this pairs "" with null; every mode is expected
            // to see no difference.
            case "DescriptionEmptyForNull": a.Description = ""; break;
            case "State": a.State = AlarmState.SNOOZED; break;
            case "CustomPropertiesReordered": a.CustomProperties = new Dictionary<string, object> { ["b"] = "x", ["a"] = 1 }; break;
            case "CustomPropertiesValue": a.CustomProperties = new Dictionary<string, object> { ["a"] = 2, ["b"] = "x" }; break;
        }

        return a;
    }

    /// <summary>
    /// Per the table, Identity differs only on Id. ScheduleKey differs on TimeZoneId, FireAt and
    /// RRule but not on Id. The deep modes differ on any content change, while reorderings and
    /// same-instant offsets stay equal.
    /// </summary>
    [Theory]
    //          field                          Identity ScheduleKey DeepNoVersion DeepWithVersion
    [InlineData("Id", false, true, false, false)]
    [InlineData("Version", true, true, true, false)]
    [InlineData("Name", true, true, false, false)]
    [InlineData("TimeZoneId", true, false, false, false)]
    [InlineData("FireAt", true, false, false, false)]
    [InlineData("FireAtSameInstantOtherOffset", true, true, true, true)]
    [InlineData("NextFireAt", true, true, false, false)]
    [InlineData("RRule", true, false, false, false)]
    [InlineData("RDatesReordered", true, true, true, true)]
    [InlineData("CategoriesReordered", true, true, true, true)]
    [InlineData("CategoriesCase", true, true, false, false)]
    [InlineData("DescriptionEmptyForNull", true, true, true, true)]
    [InlineData("State", true, true, false, false)]
    [InlineData("CustomPropertiesReordered", true, true, true, true)]
    [InlineData("CustomPropertiesValue", true, true, false, false)]
    public void Modes_CompareAlarmsThatDifferInOneField(string field, params bool[] expected)
    {
        var original = new TestAlarm();
        var changed = Changed(field);

        for (var i = 0; i < Modes.Length; i++)
        {
            Assert.Equal(expected[i], Modes[i].Equals(original, changed));
            Assert.Equal(expected[i], Modes[i].Equals(changed, original));
            // Hashes are compared only for equal pairs, since unequal alarms may still share a
            // hash.
            if (expected[i])
            {
                Assert.Equal(Modes[i].GetHashCode(original), Modes[i].GetHashCode(changed));
            }
        }
    }

    [Fact]
    public void WithTimeTolerance_TreatsNearbyTimesAsEqualAndKeepsHashesInAgreement()
    {
        var a = new TestAlarm();
        // b is 40 seconds off on both FireAt and EndAt, inside one minute. far is 61 seconds off,
        // outside it. noEnd has no EndAt at all, which tolerance cannot bridge.
        var b = new TestAlarm { FireAt = a.FireAt.AddSeconds(40), EndAt = a.EndAt!.Value.AddSeconds(-40) };
        var far = new TestAlarm { FireAt = a.FireAt.AddSeconds(61) };
        var noEnd = new TestAlarm { EndAt = null };
        var tolerant = AlarmComparer.ScheduleKey.WithTimeTolerance(TimeSpan.FromMinutes(1));

        Assert.False(AlarmComparer.ScheduleKey.Equals(a, b));
        Assert.True(tolerant.Equals(a, b));
        // Tolerance must not break hashing: alarms that compare equal within the minute still need
        // matching hashes for sets and dictionaries.
        Assert.Equal(tolerant.GetHashCode(a), tolerant.GetHashCode(b));
        Assert.False(tolerant.Equals(a, far));
        Assert.False(tolerant.Equals(a, noEnd));
        Assert.True(AlarmComparer.DeepIgnoringVersion.WithTimeTolerance(TimeSpan.FromMinutes(1)).Equals(a, b));
    }

    [Fact]
    public void HashSet_CollapsesEqualAlarmsPerMode()
    {
        // With the default alarm, a Version change and an Id change, ScheduleKey keeps 1 alarm and
        // Identity keeps 2. DeepIgnoringVersion also keeps 2 because only Id splits them, and
        // DeepIncludingVersion keeps all 3.
        IAlarm[] alarms = [new TestAlarm(), new TestAlarm { Version = "v2" }, new TestAlarm { Id = "id-2" }];

        Assert.Single(new HashSet<IAlarm>(alarms, AlarmComparer.ScheduleKey));
        Assert.Equal(2, new HashSet<IAlarm>(alarms, AlarmComparer.Identity).Count);
        Assert.Equal(2, new HashSet<IAlarm>(alarms, AlarmComparer.DeepIgnoringVersion).Count);
        Assert.Equal(3, new HashSet<IAlarm>(alarms, AlarmComparer.DeepIncludingVersion).Count);
    }

    [Fact]
    public void DeepModes_RepeatedOrNullCategoriesHashAsTheSetSoEqualAlarmsCollapse()
    {
        // Categories are compared as a set, so a repeated entry matches a single one.
        var a1 = new TestAlarm { Categories = ["a", "a"] };
        var a2 = new TestAlarm { Categories = ["a"] };
        var deep = AlarmComparer.DeepIgnoringVersion;

        Assert.True(deep.Equals(a1, a2));
        Assert.Equal(deep.GetHashCode(a1), deep.GetHashCode(a2));
        Assert.Single(new HashSet<IAlarm>(new[] { a1, a2 }, deep));

        // Null entries are ignored, so a list holding only null matches an empty list.
        var onlyNulls = new TestAlarm { Categories = [null!] };
        var empty = new TestAlarm { Categories = [] };
        Assert.True(deep.Equals(onlyNulls, empty));
        Assert.Equal(deep.GetHashCode(onlyNulls), deep.GetHashCode(empty));
    }

    [Fact]
    public void Nulls_AreEqualOnlyToNullAndCannotBeHashed()
    {
        foreach (var mode in Modes)
        {
            Assert.True(mode.Equals(null!, null!));
            Assert.False(mode.Equals(new TestAlarm(), null!));
            // GetHashCode rejects null instead of hashing it, while Equals accepts nulls.
            Assert.Throws<ArgumentNullException>(() => mode.GetHashCode(null!));
        }

        // A null Categories list is still distinct from an empty one, unlike a list of nulls;
        // likewise a missing Recurrence differs from a present one under ScheduleKey.
        Assert.False(AlarmComparer.DeepIgnoringVersion.Equals(new TestAlarm { Categories = null }, new TestAlarm { Categories = [] }));
        Assert.False(AlarmComparer.ScheduleKey.Equals(new TestAlarm { Recurrence = null }, new TestAlarm()));
    }
}
