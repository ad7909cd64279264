// Stands in for EOSControl.Nikon.NikonBase of the camera vendors' SDK wrappers: a Nikon camera driven over
// MTP. No camera is ever connected in this stand-in, so no instance is ever made.
namespace EOSControl.Nikon;

public abstract class NikonBase : BaseMTPCamera
{
    /// <summary>Completes when the body has finished its start-up reads.</summary>
    public Task InitCompleted { get; protected set; } = Task.CompletedTask;

    public string LastLiveViewProhibition { get; protected set; } = string.Empty;

    public bool LastLiveViewProhibitionKnown { get; protected set; }

    public int LastLiveViewProhibitionRaw { get; protected set; }

    public virtual void ForcePollKeyProperties() => throw NotConnected();

    /// <summary>Focuses and waits at most timeoutMs; the result names the outcome ("rejected_..." on refusal).</summary>
    public virtual string AutoFocusAndWait(int timeoutMs, out long waitedMs)
    {
        waitedMs = 0;
        throw NotConnected();
    }
}
