using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using TaskWarden.Core.Alarm;


namespace TaskWarden.Core.AlarmSources;

/// <summary>
/// Provides alarms from a specific domain or source.
/// </summary>
/// <remarks>
/// <para>Implementations fetch alarms for a given time window.</para>
/// <para>Implementations are responsible for acquiring all data required to create alarms.</para>
/// <para>Implementations support mutation operations such as create, update, delete, and user action application.</para>
/// <para>Implementations raise <see cref="AlarmsChanged"/> when the underlying alarm set changes.</para>
/// <para>Raising this event triggers a merge of the latest fetched alarms with the host's in-memory alarm collection.</para>
/// <para>Implementations should return <c>0</c> from <see cref="IHashCodeProvider.GetHashCode"/> until the first alarms are fetched.</para>
/// </remarks>
/// <example>
/// <para><b>Example</b></para>
/// <para>A calendar alarm source implementation would:</para>
/// <list type="bullet">
/// <item><description>Provide a display name from resource file localized strings.</description></item>
/// <item><description>Invoke an internal configuration wizard as required on implementation instantiation.</description></item>
/// <item><description>Implement <see cref="IAlarmSourceSettings"/> for integrated configuration persistence.</description></item>
/// <item><description>Fetch calendar events from sources such as system APIs or external services.</description></item>
/// <item><description>Map events to <see cref="IAlarm"/> instances and compute next fires.</description></item>
/// <item><description>Attach metadata (e.g., organizer, categories, location) via <see cref="IAlarm.CustomProperties"/> dictionary as required.</description></item>
/// </list>
/// </example>
public interface IAlarmSource : IDisposable
{
    /// <summary>Unique identifier of the alarm source (not shown in UI).</summary>
    /// <remarks>
    /// Typical format: [TENANT|AUTHOR] + ":" + [AUTHOR_DEFINED_CLASS_NAME]
    /// </remarks>
    string Key { get; }

    /// <summary>Display name of the domain/source.</summary>
    /// <remarks>Typical format: NAME + " [" + [TENANT|AUTHOR] + "]"</remarks>
    string DisplayName { get; }

    /// <summary>Capabilities of this source (e.g., support for create, update, delete etc).</summary>
    AlarmSourceCapabilities Capabilities { get; }

    /// <summary>
    /// Source-specific settings (formerly "options")
    /// </summary>
    IAlarmSourceSettings Settings { get; }

    /// <summary>
    /// Takes no window argument; which time range is returned is decided by the source.
    /// </summary>
    Task<IReadOnlyList<IAlarm>> FetchAsync(CancellationToken ct);

    /// <summary>
    /// The returned alarm is what the caller should use from then on, since the source may assign
    /// an Id or a Version.
    /// </summary>
    Task<IAlarm> CreateAsync(IAlarm alarm, CancellationToken ct);

    Task<IAlarm> UpdateAsync(IAlarm alarm, CancellationToken ct);

    /// <summary>
    /// Only the alarm id is passed. The source key is implied by the source instance that receives
    /// the call.
    /// </summary>
    Task DeleteAsync(string alarmId, CancellationToken ct);

    /// <summary>
    /// Returns the alarm as it is after the action, for example in its snoozed or dismissed state.
    /// </summary>
    Task<IAlarm> ApplyActionAsync(string alarmId, AlarmAction action, CancellationToken ct);

    /// <summary>
    /// Carries the latest fetched alarms. Raising it triggers a merge into the host's in-memory
    /// alarms.
    /// </summary>
    event EventHandler<IReadOnlyList<IAlarm>>? AlarmsChanged;
}
