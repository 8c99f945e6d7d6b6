using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace TaskWarden.Core.UI.Helpers;

/// <summary>
/// Alarm-editor helpers that have no Android or WPF dependency and therefore
/// live in Core where they are shared by every platform project.
/// </summary>
public static class AlarmActionHelpers
{
    /// <summary>
    /// Returns the display string declared with <see cref="DisplayAttribute"/>
    /// (or the BCL <see cref="System.ComponentModel.DataAnnotations.DisplayAttribute"/>)
    /// on <paramref name="enumValue"/>, falling back to the enum name when no
    /// attribute is present.
    /// </summary>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="enumValue"/> is <see langword="null"/> — not supported
    /// by this helper.
    /// </exception>
    public static string GetEnumDisplayValue(Enum enumValue)
    {
        ArgumentNullException.ThrowIfNull(enumValue);

        var type = enumValue.GetType();
        // Enum.GetName returns null for a value with no named member, such as an undeclared number
        // or an unnamed flag combination; the display string is then empty.
        var name = Enum.GetName(type, enumValue);
        if (name is null)
        {
            return string.Empty;
        }

        var field = type.GetField(name);
        if (field is null)
        {
            // When no field is found, the raw name stands in for a display value.
            return name;
        }

        // Prefer TaskWarden.DisplayAttribute when present.
        var twDisplay = field.GetCustomAttribute<global::TaskWarden.Core.UI.Helpers.DisplayAttribute>();
        if (twDisplay is not null)
        {
            return twDisplay.Value;
        }

        // Fall back to the BCL attribute; prefer Name over ShortName.
        var bclDisplay = field.GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>();
        // An empty Name falls through to ShortName, and with both empty to the enum name.
        var bclName = string.IsNullOrEmpty(bclDisplay?.Name) ? bclDisplay?.ShortName : bclDisplay.Name;
        if (!string.IsNullOrEmpty(bclName))
        {
            return bclName;
        }

        return name;
    }
}

/// <summary>
/// Application-owned replacement for the BCL
/// <see cref="System.ComponentModel.DataAnnotations.DisplayAttribute"/> used
/// by the alarm-editor enum fields. New display metadata lives in the
/// TaskWarden namespace; the BCL attribute is still consulted as a fallback
/// in <see cref="AlarmActionHelpers.GetEnumDisplayValue"/>.
/// </summary>
[AttributeUsage(AttributeTargets.All)]
public class DisplayAttribute(string value) : Attribute
{
    /// <summary>
    /// Callers receive the value as given to the constructor, so a null or empty string passed in
    /// is returned by GetEnumDisplayValue without falling back.
    /// </summary>
    public string Value { get; } = value;
}
