/*
 * Checks that AlarmAction and AlarmState serialize to member-name strings and back with default
 * System.Text.Json options. Since no options are passed, the string form must come from the enum
 * types themselves.
 */
using System.Text.Json;
using TaskWarden.Core.Alarm;

namespace Core.Tests;

public class SerializationTests
{
    [Fact]
    public void AlarmEnums_SerializeToAndFromJsonByMemberName()
    {
        Assert.Equal("\"SNOOZE_TEN_MIN\"", JsonSerializer.Serialize(AlarmAction.SNOOZE_TEN_MIN));
        Assert.Equal("\"ERROR\"", JsonSerializer.Serialize(AlarmState.ERROR));
        Assert.Equal(AlarmAction.REMOVE, JsonSerializer.Deserialize<AlarmAction>("\"REMOVE\""));
        Assert.Equal(AlarmState.SNOOZED, JsonSerializer.Deserialize<AlarmState>("\"SNOOZED\""));
    }
}
