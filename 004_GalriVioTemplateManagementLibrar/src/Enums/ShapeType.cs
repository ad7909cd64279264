/*
 * Shape kinds that can be drawn, plus None for no shape.
 */
using System.ComponentModel;

namespace GalriVio.TemplateManagementLibrary.Core.Enums;

public enum ShapeType
{
    [Description("Rectangle")]
    Rectangle, 
    [Description("Circle")]
    Circle, 
    [Description("Triangle")]
    Triangle, 
    [Description("Star")]
    Star, 
    [Description("Diamond")]
    Diamond, 
    [Description("Hexagon")]
    Hexagon, 
    [Description("Arrow")]
    Arrow,
    /// <summary>
    /// None comes last as value 7, so an unset ShapeType defaults to Rectangle, not None.
    /// </summary>
    None
}
