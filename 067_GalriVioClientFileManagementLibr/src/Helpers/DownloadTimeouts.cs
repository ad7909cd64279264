using System;

namespace GalriVio.Client.FileManagementLibrary.Helpers;

/// <summary>
/// Download / socket timeout caps for single-stream requests.
/// </summary>
public static class DownloadTimeouts
{
    /// <summary>Images: 10 min max.</summary>
    public const int ImageMaxSeconds = 600;

    /// <summary>Video / bulk / archives: cap at 30 min.</summary>
    public const int LargeMediaMaxSeconds = 1800;

    /// <summary>60s floor; +1s per 20 KB; max seconds clamped.</summary>
    public static int ForBytes(long bytes, int maxSeconds)
    {
        // The result always lies in [60, max(60, maxSeconds)]. Negative bytes count as 0. Example:
        // 20,000,000 bytes gives 60 + 1000 = 1060, capped to 600 for images.
        return (int)Math.Clamp(60 + Math.Max(0L, bytes) / 20_000, 60, Math.Max(60, maxSeconds));
    }
}
