namespace GalriVio.Client.CaptureLibrary.Enums;

/// <summary>
/// Where a DSLR body draws its power from; Unknown when the camera does not report it.
/// </summary>
public enum CameraPowerSource
{
    Unknown,
    Battery,
    AcAdapter,
}
