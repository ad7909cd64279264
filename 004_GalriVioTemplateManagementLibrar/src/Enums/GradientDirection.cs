/*
 * Direction choices for a gradient; Horizontal is value 0 and so the default for an unset field.
 */
using System.ComponentModel;

namespace GalriVio.TemplateManagementLibrary.Core.Enums;

public enum GradientDirection
{
    [Description("Horizontal")]
    Horizontal,
    [Description("Vertical")]
    Vertical,
    [Description("Diagonal")]
    Diagonal,
    [Description("DiagonalReverse")]
    DiagonalReverse
}
