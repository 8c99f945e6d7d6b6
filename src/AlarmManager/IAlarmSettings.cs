using System.Collections.Generic;


namespace TaskWarden.Core.AlarmManager;

/// <summary>
/// Host-provided persistence for the list of enabled sources.
/// TaskWarden.Core does not know how this is stored; Runner can store it in TopShelf/WindowsRegistry etc.
/// </summary>
public interface IAlarmSettings
{
    /// <summary>
    /// Every key not in this collection is treated as disabled.
    /// </summary>
    IReadOnlyCollection<string> EnabledSourceKeys { get; }
}
