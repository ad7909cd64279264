// Stands in for the camera vendors' device manager's record of one Canon body the EDSDK listed in a scan
// (CameraScanReport.CanonBodies).
namespace CameraDeviceManager;

public class CanonBodyResult
{
    public CanonBodyResult(string name) => Name = name;

    public string Name { get; }
}
