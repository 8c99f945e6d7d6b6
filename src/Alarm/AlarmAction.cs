/*
 * Lists the actions that can apply to an alarm: four lead times before start, two snooze lengths,
 * dismiss, and dismiss with removal. Each has a display label, and JSON stores them by member
 * name.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace TaskWarden.Core.Alarm;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum AlarmAction
{
    [Display(Name = "15 Minutes Before Start")]
    FIFTEEN_MIN_BEFORE,

    [Display(Name = "10 Minutes Before Start")]
    TEN_MIN_BEFORE,

    [Display(Name = "5 Minutes Before Start")]
    FIVE_MIN_BEFORE,

    [Display(Name = "0 Minutes Before Start")]
    ZERO_MIN_BEFORE,

    [Display(Name = "5 Minutes")]
    SNOOZE_FIVE_MIN,

    [Display(Name = "10 Minutes")]
    SNOOZE_TEN_MIN,

    [Display(Name = "Dismissed")]
    DISMISS,

    [Display(Name = "Dismissed and Remove")]
    REMOVE
}
