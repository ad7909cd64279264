/*
 * Text alignment and font weight enums with explicit numbers and Description labels.
 */
using System.ComponentModel;

namespace GalriVio.UserDataLibrary.Core.Models;

public enum TextAlignType
{
    [Description("Left")]
    Left = 0,
    [Description("Center")]
    Center = 1,
    [Description("Right")]
    Right = 2
}

public enum FontWeightType
{
    [Description("Regular")]
    Regular = 0,
    [Description("Medium")]
    Medium = 1,
    /// <summary>
    /// The label reads SemiBold while the member is named Semibold.
    /// </summary>
    [Description("SemiBold")]
    Semibold = 2,
    [Description("Bold")]
    Bold = 3,
    [Description("Black")]
    Black = 4,
    [Description("Normal")]
    Normal = 5,
}
