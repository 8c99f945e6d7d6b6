/*
 * Describes what an alarm source can do, with record equality that treats SupportedActions as a
 * set. Two instances that list the same actions in a different order, or with repeats, are equal
 * and hash alike, and a null collection counts as empty.
 */
using Alarm = TaskWarden.Core.Alarm;

namespace TaskWarden.Core.AlarmSources;

public sealed record AlarmSourceCapabilities(
    bool CanCreate,
    bool CanUpdate,
    bool CanDelete,
    IReadOnlyCollection<Alarm.AlarmAction> SupportedActions,
    bool SupportsWebhooks = false)
{
    public bool Equals(AlarmSourceCapabilities? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return CanCreate == other.CanCreate
               && CanUpdate == other.CanUpdate
               && CanDelete == other.CanDelete
               && SupportsWebhooks == other.SupportsWebhooks
               && ActionSet(SupportedActions).SetEquals(ActionSet(other.SupportedActions));
    }

    public override int GetHashCode()
    {
        HashCode hash = new();
        hash.Add(CanCreate);
        hash.Add(CanUpdate);
        hash.Add(CanDelete);
        hash.Add(SupportsWebhooks);
        // Sorting the set first makes the hash independent of enumeration order, matching the set
        // comparison in Equals.
        foreach (Alarm.AlarmAction action in ActionSet(SupportedActions).Order())
        {
            hash.Add(action);
        }

        return hash.ToHashCode();
    }

    private static HashSet<Alarm.AlarmAction> ActionSet(IReadOnlyCollection<Alarm.AlarmAction>? actions) =>
        actions is null
            ? []
            : [.. actions];
}
