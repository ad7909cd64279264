/*
 * Lists camera rotations in 90-degree steps; each Description attribute holds its display label.
 */
using System.ComponentModel;

namespace GalriVio.CaptureLibrary.Core.Enums;

public enum CameraRotation
{
    [Description("0°")]
    None,
    
    [Description("90°")]
    Rotate90,
    
    [Description("180°")]
    Rotate180,
    
    [Description("270°")]
    Rotate270,
}
