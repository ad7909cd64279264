// Stands in for EOSControl.Canon.Camera of the camera vendors' SDK wrappers: the Canon EDSDK camera object
// behind a CanonSDKBase (the members the code reads).
namespace EOSControl.Canon;

public sealed class Camera
{
    internal Camera()
    {
    }

    /// <summary>True when the camera's live view (EVF) stopped answering.</summary>
    public bool IsEvfWedged { get; internal set; }
}
