// Stands in for EOSControl.Canon.CanonSDKBase of the camera vendors' SDK wrappers: a Canon camera driven
// through the Canon EDSDK, with its capture preparation, movie mode and the diagnostics of its last
// captures. No camera is ever connected in this stand-in, so no instance is ever made; a driver that were
// made would refuse every camera call as not connected.
namespace EOSControl.Canon;

public abstract partial class CanonSDKBase : BaseCameraDevice.BaseCameraDevice
{
    public Camera? Camera { get; protected set; }

    public bool IsMirrorlessBody { get; protected set; }

    /// <summary>Where stills are saved ("camera", "host", "both"); empty when unknown.</summary>
    public string StillsSaveTo { get; protected set; } = string.Empty;

    public int LastAeModeRaw { get; protected set; } = -1;

    public int LastDialPositionRaw { get; protected set; } = -1;

    public int? LastCaptureAeMode { get; protected set; }

    public int? LastCaptureDialPosition { get; protected set; }

    public int? LastCaptureAfMode { get; protected set; }

    public PreparedCaptureUse? LastPreparedCaptureUsed { get; protected set; }

    public ShutterSequence? LastShutterSequence { get; protected set; }

    public EvfAfOutcome? LastEvfAfOutcome { get; protected set; }

    public OutsideLiveViewCapture? LastOutsideLiveViewCapture { get; protected set; }

    /// <summary>Raised when saving to the card works again: trigger, free space in MB, the code it recovered from.</summary>
    public event Action<string, long, uint>? CardSavingRestored;

    /// <summary>Whether the camera may leave live view in this AE mode (not in the basic zone); false when unknown.</summary>
    public static bool IsLiveViewExitAllowed(int? aeMode) => aeMode is { } mode && mode < BasicZoneFirstAeMode;

    /// <summary>The first AE mode of the basic zone (scene modes) in the EDSDK numbering.</summary>
    private const int BasicZoneFirstAeMode = 9;

    public virtual void EnterMovieMode(string reason) => throw NotConnected();

    public virtual void ExitMovieMode(string reason) => throw NotConnected();

    /// <summary>Puts StillsSaveTo back to where stills were saved before a movie changed it.</summary>
    public virtual void RestoreStillsSaveTo(string reason) => throw NotConnected();

    /// <summary>Whether the lens focus switch is on MF; null when it cannot be read.</summary>
    public virtual bool? IsLensManualFocus() => throw NotConnected();

    public virtual int? ReadAeModeNow() => throw NotConnected();

    /// <summary>Readies the camera for a shutter due in msUntilDue() ms.</summary>
    public virtual CapturePreparation PrepareCapture(int generation, bool mirrorBody, Func<int> msUntilDue) => throw NotConnected();

    /// <summary>Lets go of a preparation; the result is the EDSDK return code.</summary>
    public virtual uint ReleasePreparedCapture(int generation) => throw NotConnected();

    public virtual void BeginPropertyBatch() => throw NotConnected();

    public virtual void EndPropertyBatch() => throw NotConnected();

    /// <summary>Whether a memory card is in the camera; null when it cannot be read.</summary>
    public virtual bool? HasStorageVolume() => throw NotConnected();

    public virtual string GetShootingModeDiagnostic() => throw NotConnected();
}
