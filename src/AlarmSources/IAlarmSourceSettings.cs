using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;


namespace TaskWarden.Core.AlarmSources;

/// <summary>
/// Each settings object is linked to its source through SourceKey, which must equal the Key of that
/// IAlarmSource.
/// </summary>
public interface IAlarmSourceSettings
{
    /// <summary>
    /// Unique identifier that matches to a <see cref="IAlarmSource"/>.
    /// </summary>
    string SourceKey { get; }

    /// <summary>
    /// Validates the consfiguration data.
    /// </summary>
    ValidationResult Validate();
}
