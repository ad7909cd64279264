/*
 * Values run 0 to 3; CameraType.Value uses member names, so renaming changes lookups.
 */
namespace GalriVio.CaptureLibrary.Core.Models;

public enum CameraTypeId
{
    Webcam = 0,
    DSLR,
    GoPro,
    DesktopEditing
}
