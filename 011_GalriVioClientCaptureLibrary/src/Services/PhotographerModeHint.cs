using GalriVio.Client.CaptureLibrary.Interfaces;

namespace GalriVio.Client.CaptureLibrary.Services;

/// <summary>
/// Kameranın desteklediği kiplere göre gösterilecek ipucu türü.
/// </summary>
public enum PhotographerModeHintKind
{
    /// <summary>
    /// Kamera fotoğraf çekimini desteklemiyor.
    /// </summary>
    UnsupportedCamera,

    /// <summary>
    /// Kamera yalnız fotoğraf çekimini destekliyor.
    /// </summary>
    PhotoOnly,

    /// <summary>
    /// Kamera fotoğraf ve video çekimini destekliyor; ipucu gerekmez.
    /// </summary>
    None,
}

// Picks the hint from the camera's photo and video support.
public static class PhotographerModeHint
{
    /// <summary>
    /// Video support matters only when photo is supported. (true, true) gives None, (true, false)
    /// gives PhotoOnly, and no photo gives UnsupportedCamera even with video.
    /// </summary>
    public static PhotographerModeHintKind For(bool supportsPhoto, bool supportsVideo)
    {
        if (supportsPhoto)
        {
            return supportsVideo
                ? PhotographerModeHintKind.None
                : PhotographerModeHintKind.PhotoOnly;
        }

        return PhotographerModeHintKind.UnsupportedCamera;
    }
}
