/*
 * Checks that AlarmSourceCapabilities equality treats supported actions as a set. Order and
 * repeats are ignored, and a null list equals an empty one. Hash codes follow the same rule, and
 * each boolean flag still counts.
 */
using TaskWarden.Core.Alarm;
using TaskWarden.Core.AlarmSources;

namespace Core.Tests;

public class AlarmSourceCapabilitiesTests
{
    [Fact]
    public void Equality_TreatsSupportedActionsAsASet()
    {
        var a = new AlarmSourceCapabilities(true, false, true, [AlarmAction.DISMISS, AlarmAction.SNOOZE_FIVE_MIN]);
        var b = new AlarmSourceCapabilities(true, false, true, [AlarmAction.SNOOZE_FIVE_MIN, AlarmAction.DISMISS, AlarmAction.DISMISS]);
        // A null action list is passed on purpose to show it hashes and compares like an empty
        // one.
        var none = new AlarmSourceCapabilities(true, false, true, null!);
        var empty = new AlarmSourceCapabilities(true, false, true, []);

        Assert.True(a == b);
        Assert.Equal(a.GetHashCode(), b.GetHashCode());
        Assert.Equal(none, empty);
        Assert.Equal(none.GetHashCode(), empty.GetHashCode());
        Assert.NotEqual(a, empty);
        Assert.NotEqual(a, a with { SupportsWebhooks = true });
        Assert.NotEqual(a, a with { CanUpdate = true });
        Assert.False(a.Equals(null));
    }
}
