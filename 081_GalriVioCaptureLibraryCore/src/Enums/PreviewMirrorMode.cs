/*
 * Lists how a preview image may be flipped, or not.
 */
namespace GalriVio.CaptureLibrary.Core.Enums;

public enum PreviewMirrorMode
{
    None,
    MirrorHorizontal,
    MirrorVertical,
}
