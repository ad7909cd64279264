using GalriVio.Client.AudioProcessorLibrary.Enums;
using GalriVio.Client.AudioProcessorLibrary.Interfaces;
using GalriVio.Client.AudioProcessorLibrary.Models.Entities;
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.Audio;

/// <summary>
/// Starts and stops the admin Session Playlist background music: it plays once per session (never
/// per page), picks the next valid track each call (a track whose saved selection is gone locally
/// is skipped), and with a fresh random draw every launch. Progress — the rotation index for
/// Sequential, the played-tracks memory for Random — persists across restarts, scoped per event
/// database. Config lives in the settings DB (SessionPlaylist* keys); playback goes through the
/// audio bus on the App channel.
/// </summary>
public class SessionPlaylistPlayer
{
    private readonly ISettingsService _settings;

    private readonly AudioProcessorLocalService _audioService;

    private readonly IAudioBus _bus;

    /// <summary>Current playlist playback id (Guid.Empty when none).</summary>
    private System.Guid _playId = System.Guid.Empty;

    /// <summary>True once StartForSession has run, until StopAndAdvance resets it.</summary>
    private bool _startedForThisSession;

    private System.Threading.CancellationTokenSource _fadeCts;

    /// <summary>Fade-out window (ms) before the track stops.</summary>
    private const int FadeOutMs = 300;

    private readonly object _lock = new object();

    public SessionPlaylistPlayer(ISettingsService settings, AudioProcessorLocalService audioService, IAudioBus bus)
    {
        _settings = settings;
        _audioService = audioService;
        _bus = bus;
    }

    /// <summary>
    /// Plays the next track if the playlist is enabled: once per session (repeated calls
    /// no-op), skipping entries whose saved selection is missing, advancing the saved
    /// rotation state.
    /// </summary>
    public void StartForSession()
    {
        try
        {
            lock (_lock)
            {
                if (_startedForThisSession)
                {
                    return;
                }
                // The flag is set before the enabled and empty checks, so a disabled or empty
                // playlist still counts as started. Later calls no-op until StopAndAdvance.
                _startedForThisSession = true;
            }

            // An unset value counts as disabled.
            if (_settings == null || !_settings.GetValue<bool?>("SessionPlaylistEnabled").GetValueOrDefault(false))
            {
                return;
            }
            var playlist = _settings.GetValue<SessionPlaylistSettings>("SessionPlaylist");
            if (playlist?.Tracks == null || playlist.Tracks.Count == 0)
            {
                return;
            }

            // Pick and advance state until one track actually plays, at most one pass over the
            // playlist (every entry tried once — no endless loop when nothing plays).
            PlaylistTrack picked = null;
            AudioLocalEntity audio = null;
            // Each PickTrack call advances and saves progress, so missing tracks are consumed from
            // the rotation too. Example: 3 tracks, Sequential at index 1, track 1 missing: index 1
            // is skipped, index 2 plays, and the saved NextIndex becomes 0.
            for (var attempt = 0; attempt < playlist.Tracks.Count; attempt++)
            {
                picked = PickTrack(playlist);
                if (picked == null)
                {
                    return;
                }
                // A LocalId of 0 or less is treated as no selection.
                var candidate = picked.LocalId > 0 ? _audioService.Repository.GetById(picked.LocalId) : null;
                if (candidate != null && !string.IsNullOrWhiteSpace(candidate.LocalPath) && FileHelper.Exists(candidate.LocalPath))
                {
                    audio = candidate;
                    break;
                }
            }
            // When every entry was missing, the loop ends with picked set but audio null.
            if (audio == null || picked == null)
            {
                return;
            }

            // Blocks until the bus returns the playback id that StopAndAdvance later fades and
            // stops.
            _playId = _bus.PlayAsync(audio, loop: false, volume: 1f, channel: AudioChannel.Music).GetAwaiter().GetResult();
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Stops the track with a short fade-out; the rotation was already advanced when the track
    /// was picked. No-op when nothing was started or nothing is playing. Idempotent.
    /// </summary>
    public void StopAndAdvance()
    {
        lock (_lock)
        {
            if (!_startedForThisSession)
            {
                return;
            }
            // Cleared first, so a repeat call returns at once even while a fade is still running.
            _startedForThisSession = false;
        }

        var id = _playId;
        // The id is taken and cleared, so a later call finds Guid.Empty and does nothing.
        _playId = System.Guid.Empty;
        if (id == System.Guid.Empty)
        {
            return;
        }

        try
        {
            // Cancels a previous fade. That fade's finally block still stops its own track.
            _fadeCts?.Cancel();
            _fadeCts = new System.Threading.CancellationTokenSource();
            // Not awaited: the fade runs on its own, this method returns at once, and errors are
            // handled inside the fade.
            FadeOutAndStopAsync(id, _fadeCts.Token);
        }
        catch (System.Exception)
        {
            // If starting the fade throws, the track is stopped immediately without fading.
            try { _bus.Stop(id); } catch { }
        }
    }

    /// <summary>Ramps the track volume down over FadeOutMs then stops it. Swallows cancellation.</summary>
    private async Task FadeOutAndStopAsync(System.Guid id, System.Threading.CancellationToken ct)
    {
        try
        {
            const int steps = 6;
            // 300 / 6 = 50 ms per step.
            var stepDelayMs = FadeOutMs / steps;
            for (var i = steps - 1; i >= 0; i--)
            {
                if (ct.IsCancellationRequested)
                {
                    return;
                }
                // The volume goes 5/6, 4/6 … 0, with a 50 ms wait after each step, so the track is
                // silent before the final stop.
                _bus.SetVolume(id, i / (float)steps);
                await Task.Delay(stepDelayMs, ct).ConfigureAwait(false);
            }
        }
        catch (System.OperationCanceledException)
        {
        }
        catch (System.Exception)
        {
        }
        finally
        {
            // Runs on completion, cancellation or error, so every fade ends with its track
            // stopped.
            try { _bus.Stop(id); } catch { }
        }
    }

    /// <summary>
    /// Picks the next track and advances the persisted rotation state (saved by this method).
    /// Sequential: cycles in entry order from the saved index (wraps; an out-of-range saved index
    /// restarts at 0). Random: picks uniformly among the entries not played yet this round, which
    /// re-enables every track once none remain.
    /// </summary>
    private PlaylistTrack PickTrack(SessionPlaylistSettings playlist)
    {
        var progress = SessionPlaylistProgressStore.Load(_settings);
        PlaylistTrack picked;

        if (playlist.Mode == PlaylistMode.Shuffle)
        {
            progress.PlayedKeys ??= new List<string>();
            // Played is matched by TrackKey, so two entries sharing a key count as played
            // together.
            var notPlayed = playlist.Tracks.Where(t => !progress.PlayedKeys.Contains(SessionPlaylistProgressStore.TrackKey(t))).ToList();
            if (notPlayed.Count == 0)
            {
                // Full round played: start a fresh round over all entries.
                progress.PlayedKeys.Clear();
                notPlayed = playlist.Tracks.ToList();
            }
            picked = notPlayed[System.Random.Shared.Next(notPlayed.Count)];
            progress.PlayedKeys.Add(SessionPlaylistProgressStore.TrackKey(picked));
        }
        else
        {
            var index = progress.NextIndex;
            // Example: a saved index of 5 with 3 tracks restarts at 0.
            if (index < 0 || index >= playlist.Tracks.Count)
            {
                index = 0;
            }
            picked = playlist.Tracks[index];
            // Example: index 2 of 3 saves 0 as the next index.
            progress.NextIndex = (index + 1) % playlist.Tracks.Count;
        }

        // Saved on every pick, even if the track then turns out to be missing locally.
        SessionPlaylistProgressStore.Save(_settings, progress);
        return picked;
    }
}
