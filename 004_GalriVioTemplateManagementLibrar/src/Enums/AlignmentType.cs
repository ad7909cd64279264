/*
 * Placement choices for an element: a Custom option plus a three-by-three grid of anchor points,
 * listed row by row.
 */
using System.ComponentModel;

namespace GalriVio.TemplateManagementLibrary.Core.Enums;

public enum AlignmentType
{ 
    /// <summary>
    /// Custom is value 0, so an unset AlignmentType field defaults to Custom.
    /// </summary>
    [Description("Custom")]
    Custom, 
    [Description("TopLeft")]
    TopLeft, 
    [Description("TopCenter")]
    TopCenter,
    [Description("TopRight")]
    TopRight, 
    [Description("CenterLeft")]
    CenterLeft, 
    [Description("Center")]
    Center,
    [Description("CenterRight")]
    CenterRight, 
    [Description("BottomLeft")]
    BottomLeft,
    [Description("BottomCenter")]
    BottomCenter, 
    [Description("BottomRight")]
    BottomRight
};
