namespace GalriVio.Client.CaptureLibrary.Services;

/// <summary>
/// What <see cref="CameraTriggeredPhotoSlot.Deliver"/> did with a received photo.
/// </summary>
public enum CameraTriggeredDelivery
{
    /// <summary>Kept pending until it is taken.</summary>
    Pending,
    /// <summary>Handed straight to the waiting caller.</summary>
    ToWaiter,
    /// <summary>A companion file of the last press; skipped.</summary>
    Companion,
    /// <summary>A JPEG companion that replaced the pending non-JPEG frame.</summary>
    CompanionReplacedPending,
}
