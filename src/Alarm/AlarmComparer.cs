using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using TaskWarden.Core.Recurrence;


namespace TaskWarden.Core.Alarm;

/// <summary>
/// General-purpose equality comparer for <see cref="IAlarm"/> with multiple comparison modes.
/// </summary>
public sealed class AlarmComparer : IEqualityComparer<IAlarm>
{
    /// <summary>
    /// Each mode picks one Equals branch and the matching hash branch in GetHashCode. A new mode
    /// must be added to both, or equal alarms may hash apart.
    /// </summary>
    private enum Mode
    {
        /// <summary>Compare by <see cref="IAlarm.SourceKey"/> + <see cref="IAlarm.Id"/> only.</summary>
        Identity,

        /// <summary>
        /// Compare by schedule (time & recurrence) only:
        /// TimeZoneId + FireAt (+EndAt) + Recurrence (RRULE text; RDATE/EXDATE pair-wise order-insensitive).
        /// Optional time tolerance may be applied on FireAt/EndAt.
        /// </summary>
        ScheduleKey,

        /// <summary>Deep equality of all public properties except <see cref="IAlarm.Version"/>.</summary>
        DeepNoVersion,

        /// <summary>Deep equality including <see cref="IAlarm.Version"/>.</summary>
        DeepWithVersion
    }

    private readonly Mode _mode;

    private AlarmComparer(Mode mode, TimeSpan? timeTolerance = null)
    {
        _mode = mode;
        // A null tolerance means zero, which makes FireAt, EndAt and the other timestamps compare
        // as exact UTC instants.
        TimeTolerance = timeTolerance ?? TimeSpan.Zero;
    }

    /// <summary>Identity comparer: SourceKey + Id.</summary>
    public static AlarmComparer Identity { get; } = new(Mode.Identity, null);

    /// <summary>Schedule-only comparer (TimeZoneId + time + recurrence).</summary>
    public static AlarmComparer ScheduleKey { get; } = new(Mode.ScheduleKey, null);

    /// <summary>Deep comparer ignoring Version.</summary>
    public static AlarmComparer DeepIgnoringVersion { get; } = new(Mode.DeepNoVersion, null);

    /// <summary>Deep comparer including Version.</summary>
    public static AlarmComparer DeepIncludingVersion { get; } = new(Mode.DeepWithVersion, null);

    /// <summary>
    /// Optional time tolerance applied when comparing FireAt/EndAt (and nullable timestamps).
    /// Default is zero (exact equality in UTC).
    /// </summary>
    public TimeSpan TimeTolerance { get; }

    /// <summary>Gets a copy of this comparer using the specified time tolerance.</summary>
    public AlarmComparer WithTimeTolerance(TimeSpan tolerance) => new(_mode, tolerance);

    /// <inheritdoc />
    public bool Equals(IAlarm x, IAlarm y)
    {
        // Reference equality is checked first, so an alarm always equals itself in every mode,
        // including two nulls.
        if (ReferenceEquals(x, y)) return true;
        if (x is null || y is null) return false;

        return _mode switch
        {
            Mode.Identity => SameIdentity(x, y),
            Mode.ScheduleKey => SameSchedule(x, y),
            Mode.DeepNoVersion => SameDeep(x, y, includeVersion: false),
            Mode.DeepWithVersion => SameDeep(x, y, includeVersion: true),
            _ => false
        };
    }

    /// <inheritdoc />
    public int GetHashCode(IAlarm obj)
    {
        // Equals accepts nulls but hashing rejects them, so a null alarm cannot be used as a key
        // in a hashed set.
        ArgumentNullException.ThrowIfNull(obj);
        var hc = new HashCode();

        switch (_mode)
        {
            case Mode.Identity:
                hc.Add(obj.SourceKey, StringComparer.Ordinal);
                hc.Add(obj.Id, StringComparer.Ordinal);
                break;

            case Mode.ScheduleKey:
                AddScheduleHash(ref hc, obj);
                break;

            case Mode.DeepNoVersion:
                AddDeepHash(ref hc, obj, includeVersion: false);
                break;

            case Mode.DeepWithVersion:
                AddDeepHash(ref hc, obj, includeVersion: true);
                break;

            default:
                // No-op, handled in Equals
                break;
        }
        return hc.ToHashCode();
    }

    #region Compare helpers

    private static bool SameIdentity(IAlarm a, IAlarm b) =>
        string.Equals(a.SourceKey, b.SourceKey, StringComparison.Ordinal) &&
        string.Equals(a.Id, b.Id, StringComparison.Ordinal);

    private bool SameSchedule(IAlarm a, IAlarm b)
    {
        // Core schedule fields
        if (!string.Equals(a.TimeZoneId, b.TimeZoneId, StringComparison.Ordinal))
            return false;

        // A tolerance of one minute treats 09:00:30Z and 09:01:00Z as the same fire time.
        if (!NearlyEqualUtc(a.FireAt, b.FireAt, TimeTolerance))
            return false;

        if (!NullableNearlyEqualUtc(a.EndAt, b.EndAt, TimeTolerance))
            return false;

        // Recurrence equality (RRULE + RDATE + EXDATE semantics)
        return RecurrenceSpecComparer.Instance.Equals(a.Recurrence, b.Recurrence);
    }

    private bool SameDeep(IAlarm a, IAlarm b, bool includeVersion)
    {
        // Identity
        if (!SameIdentity(a, b))
            return false;

        // Strings (content-sensitive)
        if (!string.Equals(a.Name, b.Name, StringComparison.Ordinal)) return false;
        // Null and empty optional strings compare equal here, and the deep hash applies the same
        // folding.
        if (!string.Equals(a.Description ?? "", b.Description ?? "", StringComparison.Ordinal)) return false;
        if (!string.Equals(a.Location ?? "", b.Location ?? "", StringComparison.Ordinal)) return false;
        if (!string.Equals(a.Organizer ?? "", b.Organizer ?? "", StringComparison.Ordinal)) return false;

        // Time fields
        if (!string.Equals(a.TimeZoneId, b.TimeZoneId, StringComparison.Ordinal)) return false;
        if (!NearlyEqualUtc(a.FireAt, b.FireAt, TimeTolerance)) return false;
        if (!NullableNearlyEqualUtc(a.EndAt, b.EndAt, TimeTolerance)) return false;
        // NextFireAt is included, so a recomputed next occurrence makes two alarms unequal in the
        // deep modes even when their other content matches.
        if (!NearlyEqualUtc(a.NextFireAt, b.NextFireAt, TimeTolerance)) return false;

        // Recurrence
        if (!RecurrenceSpecComparer.Instance.Equals(a.Recurrence, b.Recurrence)) return false;

        // Reminder
        if (a.IsReminderEnabled != b.IsReminderEnabled) return false;
        if (!NullableNearlyEqualUtc(a.ReminderTime, b.ReminderTime, TimeTolerance)) return false;

        // State
        if (a.State != b.State) return false;
        if (!NullableNearlyEqualUtc(a.SnoozedUntil, b.SnoozedUntil, TimeTolerance)) return false;

        // Flags
        if (a.IsAudible != b.IsAudible) return false;

        // Categories (order-insensitive; case-sensitive)
        if (!CategoriesEqual(a.Categories, b.Categories)) return false;

        // CustomProperties (deep, stable JSON projection)
        if (!CustomPropertiesComparer.Instance.Equals(a.CustomProperties, b.CustomProperties)) return false;

        // Version
        if (includeVersion)
        {
            if (!string.Equals(a.Version ?? "", b.Version ?? "", StringComparison.Ordinal)) return false;
        }

        return true;
    }

    #endregion

    #region Hash helpers

    /// <summary>
    /// This must hash the same fields that SameSchedule compares, using the same null and UTC
    /// normalisation.
    /// </summary>
    private void AddScheduleHash(ref HashCode hc, IAlarm a)
    {
        hc.Add(a.TimeZoneId, StringComparer.Ordinal);
        AddTimeHash(ref hc, a.FireAt);
        AddTimeHash(ref hc, a.EndAt);
        // Recurrence canonical
        hc.Add(RecurrenceSpecComparer.Instance.GetHashCode(a.Recurrence));
    }

    private void AddTimeHash(ref HashCode hc, DateTimeOffset? value)
    {
        // With a tolerance, equality is not transitive: 0s is close to 40s and 40s is close to 80s
        // with a 60s tolerance, but 0s is not close to 80s. No rounding bucket can keep nearby
        // times in one hash, so only whether the value is present is hashed.
        if (TimeTolerance > TimeSpan.Zero)
        {
            // With tolerance, we cannot create canonical "bucket" values.
            // Use presence only to avoid obviously wrong bucketing.
            hc.Add(value.HasValue);
            return;
        }

        // No tolerance => compare as exact UTC
        hc.Add(value?.ToUniversalTime());
    }

    private void AddDeepHash(ref HashCode hc, IAlarm a, bool includeVersion)
    {
        // Identity
        hc.Add(a.SourceKey, StringComparer.Ordinal);
        hc.Add(a.Id, StringComparer.Ordinal);

        // Content
        hc.Add(a.Name, StringComparer.Ordinal);
        hc.Add(a.Description ?? "", StringComparer.Ordinal);
        hc.Add(a.Location ?? "", StringComparer.Ordinal);
        hc.Add(a.Organizer ?? "", StringComparer.Ordinal);

        // Time
        hc.Add(a.TimeZoneId, StringComparer.Ordinal);
        AddTimeHash(ref hc, a.FireAt);
        AddTimeHash(ref hc, a.EndAt);
        AddTimeHash(ref hc, a.NextFireAt);

        // Recurrence
        hc.Add(RecurrenceSpecComparer.Instance.GetHashCode(a.Recurrence));

        // Reminder
        hc.Add(a.IsReminderEnabled);
        AddTimeHash(ref hc, a.ReminderTime);

        // State
        hc.Add(a.State);
        AddTimeHash(ref hc, a.SnoozedUntil);

        // Flags
        hc.Add(a.IsAudible);

        // Categories (sorted ordinal)
        if (a.Categories is {Count: > 0} cats && cats.Any(s => s != null))
        {
            // Nulls are dropped and the rest are sorted ordinally, so list order does not change
            // the hash. Each distinct category is hashed once, as CategoriesEqual compares sets, so
            // ["a","a"] and ["a"] hash alike.
            foreach (var c in cats.Where(s => s != null).Distinct(StringComparer.Ordinal).OrderBy(s => s, StringComparer.Ordinal))
                hc.Add(c, StringComparer.Ordinal);
        }
        else
        {
            // An empty list, a list of nulls only and a null list hash the same. CategoriesEqual
            // still treats null and empty as unequal, which a hash collision permits.
            hc.Add(0);
        }

        // CustomProperties (canonical JSON)
        hc.Add(CustomPropertiesComparer.Instance.GetHashCode(a.CustomProperties));

        if (includeVersion)
            hc.Add(a.Version ?? "", StringComparer.Ordinal);
    }

    #endregion

    #region Nearly-equal helpers

    private static bool NearlyEqualUtc(DateTimeOffset a, DateTimeOffset b, TimeSpan eps)
    {
        // A tolerance of zero or less means an exact instant comparison after converting to UTC.
        if (eps <= TimeSpan.Zero)
            return a.ToUniversalTime().EqualsExact(b.ToUniversalTime());

        // Duration makes the difference absolute, so the order of the two arguments does not
        // matter.
        return (a - b).Duration() <= eps;
    }

    private static bool NullableNearlyEqualUtc(DateTimeOffset? a, DateTimeOffset? b, TimeSpan eps)
    {
        // One value present and the other null is never equal, whatever the tolerance.
        if (a.HasValue != b.HasValue) return false;
        if (!a.HasValue) return true;
        return NearlyEqualUtc(a.Value, b!.Value, eps);
    }

    private static bool CategoriesEqual(IList<string>? a, IList<string>? b)
    {
        if (ReferenceEquals(a, b)) return true;
        // A null list never equals an empty one.
        if (a is null || b is null) return false;
        if (a.Count == 0 && b.Count == 0) return true;

        // Set comparison ignores order and duplicates, and nulls are dropped. Case still matters
        // because the comparer is ordinal.
        var sa = new HashSet<string>(a.Where(s => s != null), StringComparer.Ordinal);
        var sb = new HashSet<string>(b.Where(s => s != null), StringComparer.Ordinal);
        return sa.SetEquals(sb);
    }

    #endregion
}

/// <summary>
/// Compares <see cref="RecurrenceSpec"/> values with semantic equality for RRULE,
/// order-insensitive RDATE/EXDATE pairs, and robust UTC normalization.
/// </summary>
internal sealed class RecurrenceSpecComparer : IEqualityComparer<RecurrenceSpec?>
{
    private RecurrenceSpecComparer()
    {
    }

    public static RecurrenceSpecComparer Instance { get; } = new();

    public bool Equals(RecurrenceSpec? x, RecurrenceSpec? y)
    {
        // RDATE and EXDATE are compared as sorted UTC lists, so order is ignored but duplicate
        // dates still count.
        static IEnumerable<DateTimeOffset> Norm(IEnumerable<DateTimeOffset> seq) =>
            seq.Select(d => d.ToUniversalTime()).OrderBy(d => d);

        if (ReferenceEquals(x, y)) return true;
        if (x is null || y is null) return false;

        // The RRULE text is compared ordinally. Rules that mean the same thing but are written
        // differently are unequal.
        if (!string.Equals(x.RRule ?? "", y.RRule ?? "", StringComparison.Ordinal))
            return false;

        return
            Norm(x.RDates).SequenceEqual(Norm(y.RDates)) &&
            Norm(x.ExDates).SequenceEqual(Norm(y.ExDates));
    }

    public int GetHashCode(RecurrenceSpec? obj)
    {
        if (obj is null) return 0;

        var hc = new HashCode();
        hc.Add(obj.RRule ?? "", StringComparer.Ordinal);

        void AddSeq(IEnumerable<DateTimeOffset> seq)
        {
            foreach (var d in seq.Select(s => s.ToUniversalTime()).OrderBy(s => s))
                hc.Add(d);
        }

        AddSeq(obj.RDates);
        AddSeq(obj.ExDates);

        return hc.ToHashCode();
    }
}

/// <summary>
/// Deep-compares CustomProperties by serializing to a canonical JSON projection.
/// </summary>
internal sealed class CustomPropertiesComparer : IEqualityComparer<IDictionary<string, object>>
{
    /// <summary>
    /// The hash and the equality both come from this serialized string, so they stay consistent.
    /// </summary>
    private static readonly JsonSerializerOptions _opts = new(JsonSerializerDefaults.General)
        {WriteIndented = false};

    private CustomPropertiesComparer()
    {
    }

    public static CustomPropertiesComparer Instance { get; } = new();

    public bool Equals(IDictionary<string, object>? x, IDictionary<string, object>? y)
    {
        if (ReferenceEquals(x, y)) return true;
        if (x is null || y is null) return false;

        // Canonical: ordered by key (StringComparer.Ordinal) then serialized to JSON.
        return SerializeStable(x) == SerializeStable(y);
    }

    public int GetHashCode(IDictionary<string, object>? obj) =>
        obj is null ? 0 : SerializeStable(obj).GetHashCode(StringComparison.Ordinal);

    private static string SerializeStable(IDictionary<string, object>? dict)
    {
        // Keys are re-inserted in ordinal order so the serialized text does not depend on the
        // original insertion order. This relies on Dictionary enumerating in insertion order when
        // nothing has been removed from it.
        var canon = dict!
            .OrderBy(kv => kv.Key, StringComparer.Ordinal)
            .ToDictionary(kv => kv.Key, kv => kv.Value);

        return JsonSerializer.Serialize(canon, _opts);
    }
}

/// <summary>
/// Small extension helpers for DateTimeOffset equality and normalization.
/// </summary>
internal static class DateTimeOffsetExtensions
{
    /// <summary>
    /// An offset of zero is returned unchanged. Any other offset is shifted to UTC, keeping the
    /// same instant.
    /// </summary>
    public static DateTimeOffset ToUniversalTime(this DateTimeOffset dto) =>
        dto.Offset == TimeSpan.Zero ? dto : dto.ToOffset(TimeSpan.Zero);

    /// <summary>
    /// The instant is compared, not the offset, so 10:00+02:00 equals 08:00Z.
    /// </summary>
    public static bool EqualsExact(this DateTimeOffset a, DateTimeOffset b) =>
        a.ToUniversalTime().UtcDateTime == b.ToUniversalTime().UtcDateTime;
}
