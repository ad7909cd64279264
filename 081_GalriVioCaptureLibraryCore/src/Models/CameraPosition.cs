/*
 * Gives where a camera faces or sits; Front is zero.
 */
namespace GalriVio.CaptureLibrary.Core.Models;

public enum CameraPosition
{
    Front = 0,
    Back,
    Unknown,
    External
}
