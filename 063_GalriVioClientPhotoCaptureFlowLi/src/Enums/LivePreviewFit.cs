/*
 * Lists the live preview fit modes; each carries a Description attribute repeating its member
 * name.
 */
using System.ComponentModel;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.Enums;

public enum LivePreviewFit
{
    [Description("Custom")] Custom,
    [Description("Fill")] Fill,
    [Description("Center")] Center,
    [Description("Top")] Top,
    [Description("Bottom")] Bottom
}
