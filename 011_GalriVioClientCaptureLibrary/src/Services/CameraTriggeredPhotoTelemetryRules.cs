using System;

namespace GalriVio.Client.CaptureLibrary.Services;

/// <summary>Labels and values reported for a camera-triggered photo capture.</summary>
public static class CameraTriggeredPhotoTelemetryRules
{
    /// <summary>The capture's result label.</summary>
    public static string Result(bool cancelled, bool connected, bool success)
    {
        // Success is read only for uncancelled captures; a cancellation is labelled by connection
        // state.
        if (!cancelled)
            return success ? "delivered" : "error";
        return connected ? "cancelled" : "disconnected";
    }

    /// <summary>The camera brand label.</summary>
    public static string Brand(bool canon, bool nikon)
    {
        // Canon wins when both flags are set.
        if (canon)
            return "canon";
        return nikon ? "nikon" : "other";
    }

    /// <summary>The release time: -1 when LiveView need not be turned off, -2 when it was released before the wait.</summary>
    public static long ReleaseMs(bool needsLiveViewOff, bool releasedBeforeWait, long measuredMs)
    {
        // -1 takes precedence over -2. Measured times are expected to be non-negative, so the
        // sentinels stay distinct.
        if (!needsLiveViewOff)
            return -1;
        return releasedBeforeWait ? -2 : measuredMs;
    }

    /// <summary>True for a specific camera model, false for an empty or generic one.</summary>
    public static bool IsKnownModel(string modelId) =>
        !string.IsNullOrWhiteSpace(modelId) && !string.Equals(modelId, "Generic_DSLR", StringComparison.Ordinal);
}
