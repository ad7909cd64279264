using System.Diagnostics;
using GalriVio.Client.AudioProcessorLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Helpers;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// Silences the booth before its screen is swapped away: every sound on the audio bus stops.
/// </summary>
public static class BoothMediaSilencer
{
    /// <summary>
    /// Stops every channel of the audio bus. Without a registered bus there is nothing to stop; a
    /// failure is only logged, so a screen swap is never blocked.
    /// </summary>
    public static Task MuteAllAsync(string reason)
    {
        try
        {
            ServiceHelper.GetService<IAudioBus>()?.StopAll();
            Trace.WriteLine($"[MEDIA] booth media silenced ({reason})");
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[MEDIA] silencing failed ({reason}): {ex.GetType().Name} {ex.Message}");
        }
        return Task.CompletedTask;
    }
}
