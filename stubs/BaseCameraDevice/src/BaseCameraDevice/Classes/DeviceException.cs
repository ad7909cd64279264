// Stands in for BaseCameraDevice.Classes.DeviceException of the camera vendors' device library: a camera
// reported an error code.
namespace BaseCameraDevice.Classes;

public class DeviceException : Exception
{
    public DeviceException(string message, uint errorCode) : base(message) => ErrorCode = errorCode;

    public uint ErrorCode { get; }
}
