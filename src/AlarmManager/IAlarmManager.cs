using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using TaskWarden.Core.Alarm;


namespace TaskWarden.Core.AlarmManager;

/// <summary>
/// Provides centralized orchestration for alarm sources and alarms within the TaskWarden ecosystem.
/// Coordinates alarm source discovery, scheduling, synchronization, and lifecycle management across plugins.
/// </summary>
public interface IAlarmManager : IDisposable
{
    #region Alarm Manager Definition

    /// <summary>
    /// Gets the display name of the alarm manager.
    /// Example: "Alarm Manager".
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Unique identifier of the alarm manager (not shown in UI).
    /// <remarks>
    /// Typical format: [TENANT|AUTHOR] + ":" + [AUTHOR_DEFINED_CLASS_NAME]
    /// </remarks>
    /// </summary>
    string Key { get; }

    #endregion

    #region Lifecycle

    /// <summary>Starts the alarm manager.</summary>
    Task StartAsync(CancellationToken cancellationToken);

    /// <summary>Stops the alarm manager.</summary>
    Task StopAsync(CancellationToken cancellationToken);

    /// <summary>Refreshes the alarms from the enabled sources.</summary>
    Task RefreshAsync(CancellationToken cancellationToken);

    /// <summary>Clears the cached alarms.</summary>
    Task ClearCacheAsync(CancellationToken cancellationToken);

    #endregion

    #region Alarm Management

    /// <summary>Gets the current alarms.</summary>
    Task<IReadOnlyList<IAlarm>> GetAlarmsAsync(CancellationToken cancellationToken);

    /// <summary>Occurs when the set of alarms has been updated.</summary>
    event EventHandler<IReadOnlyList<IAlarm>>? AlarmsUpdated;

    /// <summary>Applies a user action to the alarm identified by source key and alarm id.</summary>
    Task<IAlarm> ApplyActionAsync(string sourceKey, string alarmId, AlarmAction action, CancellationToken cancellationToken);

    /// <summary>Creates a new alarm.</summary>
    Task<IAlarm> CreateAlarmAsync(IAlarm alarm, CancellationToken cancellationToken);

    /// <summary>Updates an existing alarm.</summary>
    Task<IAlarm> UpdateAlarmAsync(IAlarm alarm, CancellationToken cancellationToken);

    /// <summary>Deletes the alarm identified by source key, alarm id and version.</summary>
    Task DeleteAlarmAsync(string sourceKey, string alarmId, string version, CancellationToken cancellationToken);

    #endregion

    #region Alarm Source Management

    /// <summary>Enables or disables the alarm source with the given key.</summary>
    Task EnableSourceAsync(string sourceKey, bool enabled, CancellationToken cancellationToken);

    /// <summary>Gets whether the alarm source with the given key is enabled.</summary>
    Task<bool> IsSourceEnabledAsync(string sourceKey, CancellationToken cancellationToken);

    /// <summary>Gets the keys of the enabled alarm sources.</summary>
    Task<IReadOnlyCollection<string>> EnabledSourceKeysAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Occurs after <see cref="IAlarmManager.EnableSourceAsync"/> changes a source's enabled state.
    /// The tuple is (sourceKey, isEnabled).
    /// </summary>
    event EventHandler<(string sourceKey, bool isEnabled)>? SourceEnabledChanged;

    #endregion
}
