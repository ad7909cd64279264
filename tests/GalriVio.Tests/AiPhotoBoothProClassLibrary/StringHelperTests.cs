/*
 * Checks StringHelper.ToFirstLetterUpper: with the invariant culture, "hELLO wORLD" becomes "Hello
 * world", and null gives an empty string.
 */
using System.Globalization;
using GalriVio.AiPhotoBoothProClassLibrary.Helpers;

namespace GalriVio.Tests.AiPhotoBoothProClassLibrary;

public class StringHelperTests
{
    [Fact]
    public void ToFirstLetterUpper_raises_the_first_letter_and_lowers_the_rest()
    {
        Assert.Equal("Hello world", StringHelper.ToFirstLetterUpper("hELLO wORLD", CultureInfo.InvariantCulture));
        Assert.Equal("", StringHelper.ToFirstLetterUpper(null!));
    }
}
