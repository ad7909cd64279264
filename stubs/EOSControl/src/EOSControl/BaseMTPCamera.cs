// Stands in for EOSControl.BaseMTPCamera of the camera vendors' SDK wrappers: the base of the drivers that
// talk to a camera over MTP. No camera is ever connected in this stand-in, so no instance is ever made.
namespace EOSControl;

public abstract class BaseMTPCamera : BaseCameraDevice.BaseCameraDevice
{
    /// <summary>How the last file transfer from the camera went; null before any transfer.</summary>
    public MtpTransferInfo? LastTransfer { get; protected set; }
}
