/*
 * Lifecycle states of an alarm, written to JSON by name rather than by number.
 */
using System.Text.Json.Serialization;


namespace TaskWarden.Core.Alarm;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum AlarmState
{
    ACTIVE = 1,
    SNOOZED = 2,
    DISMISSED = 3,
    MUTED = 4,
    ERROR = 99
}
