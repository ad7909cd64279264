namespace GalriVio.Client.CaptureLibrary.Interfaces;

/// <summary>
/// Persists the brightness swap state of one camera, so a swap left on the camera by a crash can
/// be restored on the next start.
/// </summary>
public interface IBrightnessSwapStateStore
{
    /// <summary>The saved state; null when nothing is saved.</summary>
    PreviewSwapState? Load();

    /// <summary>Saves the state; null removes the saved entry.</summary>
    void Save(PreviewSwapState? state);
}
