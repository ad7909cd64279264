/*
 * Persists a camera's PreviewSwapState as JSON in MAUI Preferences under a key built from the
 * camera's unique id, so each camera keeps its own entry. Load and Save trace errors instead of
 * throwing. A failed read counts as no saved state, and saving null removes the entry.
 */
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using Microsoft.Maui.Storage;
using GalriVio.Client.CaptureLibrary.Interfaces;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services;

/// <summary>
/// <see cref="IBrightnessSwapStateStore"/> implementation writing to
/// MAUI <see cref="Preferences"/>, keyed per camera unique id.
/// </summary>
public sealed class PreferencesBrightnessSwapStateStore : IBrightnessSwapStateStore
{
    private readonly string _key;

    public PreferencesBrightnessSwapStateStore(string cameraUniqueId)
    {
        _key = "Capture.PreviewSwapState." + cameraUniqueId;
    }

    public PreviewSwapState Load()
    {
        try
        {
            // A missing key, an empty string and unreadable JSON all give null, so callers see the
            // same result for "never saved" and for a failed read.
            var raw = Preferences.Default.Get<string>(_key, null);
            return string.IsNullOrEmpty(raw)
                ? null
                : JsonSerializer.Deserialize<PreviewSwapState>(raw);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[BRIGHT] Kalıcı kayıt okunamadı ({_key}): {ex.GetType().Name}: {ex.Message}");
            return null;
        }
    }

    public void Save(PreviewSwapState state)
    {
        // Retry briefly on IOException, up to 3 attempts.
        for (int attempt = 1; ; attempt++)
        {
            // An IOException on attempts 1 and 2 sleeps 40 ms and retries; on attempt 3 the filter
            // fails, so the general handler traces it and gives up. Other exceptions are never
            // retried.
            try
            {
                if (state is null)
                {
                    Preferences.Default.Remove(_key);
                }
                else
                {
                    Preferences.Default.Set(_key, JsonSerializer.Serialize(state));
                }
                return;
            }
            catch (IOException) when (attempt < 3) { Thread.Sleep(40); }
            catch (Exception ex)
            {
                Trace.WriteLine($"[BRIGHT] Kalıcı kayıt yazılamadı ({_key}): {ex.GetType().Name}: {ex.Message}");
                return;
            }
        }
    }
}
