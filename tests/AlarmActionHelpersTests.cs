/*
 * Checks how AlarmActionHelpers.GetEnumDisplayValue picks an enum value's text. The library's own
 * Display attribute wins over the BCL DisplayAttribute. From the BCL attribute, Name is used first
 * and then ShortName. Otherwise the member name is returned, and null input throws.
 */
using TaskWarden.Core.Alarm;
using TaskWarden.Core.UI.Helpers;
using Bcl = System.ComponentModel.DataAnnotations;

namespace Core.Tests;

public class AlarmActionHelpersTests
{
    public enum Sample
    {
        /// <summary>
        /// Both attributes sit on one member so the own attribute's precedence is visible.
        /// </summary>
        [Display("Own")]
        [Bcl.Display(Name = "Bcl")]
        OwnAndBcl,

        [Bcl.Display(Name = "Bcl name")]
        BclName,

        /// <summary>
        /// An empty Name counts as unset, and ShortName is also unset here, so the member name is
        /// expected.
        /// </summary>
        [Bcl.Display(Name = "")]
        BclEmptyName,

        [Bcl.Display(ShortName = "Short")]
        BclShortName,

        [Bcl.Display(Name = "Full", ShortName = "Short")]
        BclNameAndShortName,

        Plain,
    }

    /// <summary>
    /// A value with no declared member, such as 42, is expected to give an empty string, not its
    /// number.
    /// </summary>
    [Theory]
    [InlineData(Sample.OwnAndBcl, "Own")]
    [InlineData(Sample.BclName, "Bcl name")]
    [InlineData(Sample.BclEmptyName, "BclEmptyName")]
    [InlineData(Sample.BclShortName, "Short")]
    [InlineData(Sample.BclNameAndShortName, "Full")]
    [InlineData(Sample.Plain, "Plain")]
    [InlineData((Sample)42, "")]
    [InlineData(AlarmAction.SNOOZE_FIVE_MIN, "5 Minutes")]
    public void GetEnumDisplayValue_PrefersOwnAttributeThenBclThenTheName(Enum value, string expected)
    {
        Assert.Equal(expected, AlarmActionHelpers.GetEnumDisplayValue(value));
    }

    [Fact]
    public void GetEnumDisplayValue_RejectsNull()
    {
        Assert.Throws<ArgumentNullException>(() => AlarmActionHelpers.GetEnumDisplayValue(null!));
    }
}
