using System.ComponentModel;

namespace GalriVio.Client.ImageProcessorLibrary.Enums;

/// <summary>
/// Shape types available in ImageProcessorLibrary
/// </summary>
public enum ShapeType
{
    /// <summary>
    /// Rectangle shape
    /// </summary>
    [Description("Rectangle")]
    Rectangle = 0,

    /// <summary>
    /// Circle shape
    /// </summary>
    [Description("Circle")]
    Circle = 1,

    /// <summary>
    /// Triangle shape
    /// </summary>
    [Description("Triangle")]
    Triangle = 2,

    /// <summary>
    /// Star shape
    /// </summary>
    [Description("Star")]
    Star = 3,

    /// <summary>
    /// Diamond shape
    /// </summary>
    [Description("Diamond")]
    Diamond = 4,

    /// <summary>
    /// Hexagon shape
    /// </summary>
    [Description("Hexagon")]
    Hexagon = 5,

    /// <summary>
    /// Arrow shape
    /// </summary>
    [Description("Arrow")]
    Arrow = 6
}
