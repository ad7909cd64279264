using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.Audio;

internal static class SessionPlaylistProgressStore
{
    private const string KeyPrefix = "SessionPlaylistProgress_";

    /// <summary>
    /// Progress is scoped by the event database's cloud id, else "L" plus its local id, else "none"
    /// when there is no event database. Each database keeps its own rotation.
    /// </summary>
    private static string KeyFor(ISettingsService settings) =>
        KeyPrefix + (settings?.GetEventDbInfo() is { } info
            ? (string.IsNullOrEmpty(info.CloudId) ? $"L{info.LocalId}" : info.CloudId)
            : "none");

    /// <summary>Loads persisted progress; empty progress when nothing is stored yet.</summary>
    public static SessionPlaylistProgress Load(ISettingsService settings)
    {
        try
        {
            // Stored in MAUI Preferences on the device, not in the settings database.
            var json = Microsoft.Maui.Storage.Preferences.Default.Get(KeyFor(settings), string.Empty);
            if (string.IsNullOrWhiteSpace(json))
            {
                return new SessionPlaylistProgress();
            }
            // Unreadable JSON, or a JSON null, yields fresh progress instead of throwing.
            return JsonSerializer.Deserialize<SessionPlaylistProgress>(json) ?? new SessionPlaylistProgress();
        }
        catch (Exception)
        {
            return new SessionPlaylistProgress();
        }
    }

    /// <summary>Persists progress for the given entry scope (best-effort).</summary>
    public static void Save(ISettingsService settings, SessionPlaylistProgress progress)
    {
        try
        {
            // Write failures are swallowed, so the rotation may simply not advance.
            Microsoft.Maui.Storage.Preferences.Default.Set(KeyFor(settings), JsonSerializer.Serialize(progress ?? new SessionPlaylistProgress()));
        }
        catch (Exception)
        {
        }
    }

    /// <summary>Clears progress (Sequential wraps to Track 1 again; Random starts a fresh round).</summary>
    public static void Reset(ISettingsService settings)
    {
        Save(settings, new SessionPlaylistProgress());
    }

    /// <summary>
    /// Keeps persisted progress coherent with the given playlist: drops played-track memory for
    /// removed tracks and clamps an out-of-range next-track index to 0, saving only when
    /// something changed.
    /// </summary>
    public static void PruneToTracks(ISettingsService settings, IEnumerable<PlaylistTrack> tracks)
    {
        var entries = tracks?.Where(t => t != null).ToList() ?? new List<PlaylistTrack>();
        var progress = Load(settings);
        var changed = false;

        // An empty track list always resets the index to 0. Example: NextIndex 4 with 3 tracks
        // becomes 0.
        if (progress.NextIndex >= entries.Count || progress.NextIndex < 0)
        {
            progress.NextIndex = 0;
            changed = true;
        }

        if (progress.PlayedKeys?.Count > 0)
        {
            var valid = new HashSet<string>(entries.Select(TrackKey));
            // Stale keys are removed so the Random round can complete once every current track is
            // played.
            if (progress.PlayedKeys.RemoveAll(k => !valid.Contains(k)) > 0)
            {
                changed = true;
            }
        }

        if (changed)
        {
            Save(settings, progress);
        }
    }

    /// <summary>
    /// A track without a cloud id is keyed "L" plus LocalId, and a null track gives "L0". Keys must
    /// stay stable because stored PlayedKeys are compared against them.
    /// </summary>
    public static string TrackKey(PlaylistTrack track) =>
        string.IsNullOrEmpty(track?.CloudId) ? $"L{track?.LocalId ?? 0}" : track.CloudId;
}

/// <summary>
/// Persisted playback rotation state: NextIndex for Sequential mode, PlayedKeys for Random mode
/// (keys are TrackKey values). Scoped per event database.
/// </summary>
internal class SessionPlaylistProgress
{
    public int NextIndex { get; set; }

    public List<string> PlayedKeys { get; set; } = new();
}
