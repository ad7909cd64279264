namespace GalriVio.Client.CaptureLibrary.Enums;

/// <summary>
/// Quality bucket of the live preview. Normal is 0, so a stored or unset value reads as Normal
/// and is not pushed to the device.
/// </summary>
public enum LiveViewQuality
{
    Normal,
    Low,
    High,
}
