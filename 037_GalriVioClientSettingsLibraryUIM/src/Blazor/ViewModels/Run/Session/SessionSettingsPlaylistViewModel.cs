/*
 * A view model for editing the session playlist stored in settings: it adds audio files as tracks,
 * removes and reorders them, previews them and stores the playlist mode and enabled flag. Picked
 * files are checked for size and imported through the audio service, then saved as tracks under
 * the "SessionPlaylist" setting. Tracks that have no cloud ID get a SyncCompleted watcher, which
 * writes the cloud ID into the in-memory settings once the upload reports it. Preview state is
 * kept in two fields, and each change raises Tracks so the UI re-reads IsPreviewing. Dispose
 * detaches any watchers still attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalriVio.Client.AudioProcessorLibrary.Interfaces;
using GalriVio.Client.AudioProcessorLibrary.Models.Entities;
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.AudioProcessorLibrary.UI.MAUI.Extensions;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services.Audio;
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Run.Session;

public class SessionSettingsPlaylistViewModel : SettingsViewModelBase
{
    private readonly AudioProcessorLocalService _audioService;
    private readonly FilePickerService _filePicker;

    /// <summary>
    /// Replaced by ReloadSettings in the constructor, so the list is non-null from then on.
    /// </summary>
    private SessionPlaylistSettings _settings = new();
    private bool _isBusy;
    private string _error;

    // Preview
    private int _previewLocalId;
    /// <summary>
    /// A LocalId of 0 and Guid.Empty mean no preview is active.
    /// </summary>
    private Guid _previewPlayId = Guid.Empty;

    // Deferred cloud uploads: LocalId -> watched audio entities (Upload abone wrapper -> SyncCompleted)
    private readonly object _watchLock = new();
    /// <summary>
    /// Holds the LocalIds that already have a handler, so an entity is not subscribed twice.
    /// </summary>
    private readonly HashSet<int> _watchedLocalIds = new();
    /// <summary>
    /// Keeps each entity and handler pair so Dispose can unsubscribe handlers that never fired.
    /// </summary>
    private readonly List<(AudioLocalEntity audio, EventHandler handler)> _watchers = new();

    /// <summary>
    /// 30 * 1024 * 1024 = 31,457,280 bytes, shown to the user as 30 MB.
    /// </summary>
    private const long MaxTrackSizeBytes = 30L * 1024 * 1024;

    public SessionSettingsPlaylistViewModel(
        ISettingsService settingsService,
        AudioProcessorLocalService audioService,
        FilePickerService filePicker) : base(settingsService)
    {
        _audioService = audioService;
        _filePicker = filePicker;
        ReloadSettings();
    }

    public bool IsBusy
    {
        get => _isBusy;
        private set => SetProperty(ref _isBusy, value);
    }

    public string Error
    {
        get => _error;
        private set => SetProperty(ref _error, value);
    }

    public IReadOnlyList<PlaylistTrack> Tracks => _settings.Tracks;
    public bool HasTracks => _settings.Tracks.Count > 0;

    public bool Enabled
    {
        // A missing or null setting reads as false.
        get => SettingsService?.GetValue<bool?>("SessionPlaylistEnabled") ?? false;
        set
        {
            if (Enabled == value)
                return;

            SettingsService?.SaveSettingAsync("SessionPlaylistEnabled", value);
            OnPropertyChanged(nameof(Enabled));
        }
    }

    public string Mode
    {
        get => _settings.Mode.ToString();
        set
        {
            // Strings that do not parse as a PlaylistMode are ignored and nothing is saved.
            if (!Enum.TryParse(value, out PlaylistMode mode))
                return;
            if (_settings.Mode == mode)
                return;

            _settings.Mode = mode;
            // Saved playback progress is cleared whenever the mode changes.
            SessionPlaylistProgressStore.Reset(SettingsService);
            Save();
            OnPropertyChanged(nameof(Mode));
        }
    }

    protected override void ReloadSettings()
    {
        _settings = SettingsService?.GetValue<SessionPlaylistSettings>("SessionPlaylist") ?? new SessionPlaylistSettings();
        // Guards against stored settings whose track list was saved as null.
        _settings.Tracks ??= new List<PlaylistTrack>();

        // Runs on every reload, including the first one from the constructor, so uploads still
        // pending from earlier sessions are picked up again.
        RefreshPendingUploads();
    }

    private void Save()
    {
        // Tracks and HasTracks are raised after every save so bound lists refresh.
        SettingsService?.SaveSettingAsync("SessionPlaylist", _settings);
        OnPropertyChanged(nameof(Tracks));
        OnPropertyChanged(nameof(HasTracks));
    }

    public async Task AddTracksAsync()
    {
        // Prevents a second picker from opening while an import is still running.
        if (IsBusy)
            return;

        IsBusy = true;
        Error = null;
        try
        {
            var pick = await _filePicker.PickAsync(FileType.Audio, multipleAllowed: true);
            // A cancelled or empty pick returns before Save, and the finally block still clears
            // IsBusy.
            if (!pick.Success || pick.FileResults == null || pick.FileResults.Count == 0)
                return;

            foreach (var file in pick.FileResults)
            {
                try
                {
                    // The stream is opened only to read its length and is disposed before the
                    // import reads the file by path.
                    using (var stream = await file.OpenReadAsync())
                    {
                        if (stream.Length > MaxTrackSizeBytes)
                        {
                            // Each failing file overwrites Error, so only the last problem in a
                            // batch stays visible.
                            Error = $"{file.FileName}: dosya çok büyük (max {MaxTrackSizeBytes / (1024 * 1024)} MB)";
                            continue;
                        }
                    }

                    var path = file.FullPath;
                    // The import runs on a worker thread so the awaiting caller is not blocked.
                    var import = await Task.Run(() => _audioService.ImportFileFromLocalPath(path));
                    if (import?.Success != true || import.File is not AudioLocalEntity audio)
                    {
                        Error = $"{file.FileName}: içe aktarılamadı";
                        continue;
                    }

                    // A file whose import resolves to a LocalId already in the list is skipped
                    // without adding a watcher.
                    if (_settings.Tracks.Any(t => t.LocalId == audio.LocalId))
                        continue;

                    var track = new PlaylistTrack
                    {
                        LocalId = audio.LocalId,
                        CloudId = audio.CloudId,
                        Name = System.IO.Path.GetFileNameWithoutExtension(file.FileName),
                        DurationSeconds = audio.Duration.TotalSeconds
                    };
                    _settings.Tracks.Add(track);

                    WatchUpload(audio);
                }
                catch (Exception ex)
                {
                    Error = $"{file.FileName}: {ex.Message}";
                }
            }

            // Saved once after the loop, so the files added in one pick are stored together.
            Save();
        }
        catch (Exception ex)
        {
            Error = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    // Track yüklemesi kayda değer cloud ID verdiğinde ayara yaz (local->cloud mapping — yüklemenin kendisi abonelik ile zaten sürüyor)
    private void WatchUpload(AudioLocalEntity audio)
    {
        // Entities already present in the cloud need no watcher.
        if (audio == null || audio.IsCloudObjectExist)
            return;

        lock (_watchLock)
        {
            if (!_watchedLocalIds.Add(audio.LocalId))
                return; // zaten izleniyor
        }

        // Declared as null first so the lambda can refer to itself when it unsubscribes.
        EventHandler handler = null;
        handler = (s, e) =>
        {
            try
            {
                if (s is AudioLocalEntity entity)
                {
                    // Unsubscribing before applying the ID makes the handler act on one completion
                    // only.
                    Unwatch(audio, handler);
                    ApplyCloudId(entity.LocalId, entity.CloudId);
                }
            }
            catch (Exception)
            {
                // swallow
            }
        };

        audio.SyncCompleted += handler;
        lock (_watchLock)
            _watchers.Add((audio, handler));
    }

    private void Unwatch(AudioLocalEntity audio, EventHandler handler)
    {
        try
        {
            if (audio != null)
                audio.SyncCompleted -= handler;
        }
        catch
        {
            // swallow
        }

        lock (_watchLock)
        {
            // A null entity removes LocalId 0 from the set.
            _watchedLocalIds.Remove(audio?.LocalId ?? 0);
            // Matches by reference, so only this exact entity and handler pair is dropped.
            _watchers.RemoveAll(w => ReferenceEquals(w.audio, audio) && ReferenceEquals(w.handler, handler));
        }
    }

    // Yüklenen parçanın ayardaki cloud kaydına CloudId yaz (mapping oradan okunur)
    private void ApplyCloudId(int localId, string cloudId)
    {
        if (string.IsNullOrEmpty(cloudId))
            return;

        // Works on the in-memory settings, so tracks added or removed but not yet saved are kept
        // and the saved value and the in-memory list stay the same object.
        var settings = _settings;
        if (settings?.Tracks == null)
            return;

        var track = settings.Tracks.FirstOrDefault(t => t != null && t.LocalId == localId);
        // For example, with localId 7 and cloudId "abc", the track with LocalId 7 gets "abc" and
        // is saved; if it already has "abc" nothing happens.
        if (track == null || track.CloudId == cloudId)
            return; // parça artık yok veya zaten idi

        track.CloudId = cloudId;
        SettingsService?.SaveSettingAsync("SessionPlaylist", settings);

        _settings = settings;
        OnPropertyChanged(nameof(Tracks));
        OnPropertyChanged(nameof(HasTracks));
    }

    // Ayar geri yüklendiğinde, kayda değer cloud ID'si olmayan (eski dosyadan yüklenen veya import anında
    // henüz senkron olmayan) parçalar için yükleme tetiklenmiş olabilir — izlemeyi yeniden kur (eksik parçaları tarar)
    private void RefreshPendingUploads()
    {
        // The loop runs over a snapshot of the tracks that have no cloud ID.
        foreach (var track in _settings.Tracks.Where(t => string.IsNullOrEmpty(t.CloudId)).ToList())
        {
            try
            {
                // A missing entity skips the track, and any exception is swallowed per track so
                // one failure does not stop the rest.
                var audio = _audioService.Repository.GetById(track.LocalId);
                if (audio == null)
                    continue;

                // If the repository already has a cloud ID, it is written at once instead of
                // waiting for an event.
                if (!string.IsNullOrEmpty(audio.CloudId))
                    ApplyCloudId(audio.LocalId, audio.CloudId);
                else
                    WatchUpload(audio);
            }
            catch (Exception)
            {
                // swallow
            }
        }
    }

    // ----- List ops -----

    public void RemoveTrack(PlaylistTrack track)
    {
        if (track == null)
            return;
        // Tracks are removed by reference, so a track that is not in the list does not cause a
        // save.
        if (!_settings.Tracks.Remove(track))
            return;

        ClampProgress();
        Save();
    }

    public void MoveTrack(PlaylistTrack track, int delta)
    {
        var index = _settings.Tracks.IndexOf(track);
        // With three tracks, index 2 and delta +1 give target 3, which is not below Count, so the
        // move is ignored; a track that is not found gives index -1 and is also ignored.
        var target = index + delta;
        if (index < 0 || target < 0 || target >= _settings.Tracks.Count)
            return;

        _settings.Tracks.RemoveAt(index);
        _settings.Tracks.Insert(target, track);

        ClampProgress();
        Save();
    }

    private void ClampProgress()
    {
        // Removing or reordering tracks prunes saved progress against the current track list.
        SessionPlaylistProgressStore.PruneToTracks(SettingsService, _settings.Tracks);
    }

    // ----- Preview -----

    public bool IsPreviewing(PlaylistTrack track)
    {
        return track != null && _previewLocalId == track.LocalId;
    }

    public async Task TogglePreviewAsync(PlaylistTrack track)
    {
        if (track == null)
            return;

        try
        {
            // Captured before StopPreview clears the state, so toggling the playing track only
            // stops it.
            bool wasPreviewing = IsPreviewing(track);
            StopPreview();
            if (wasPreviewing)
                return;

            var audio = _audioService.Repository.GetById(track.LocalId);
            if (audio == null)
                return;

            _previewLocalId = track.LocalId;
            // Raised before playback starts so the UI marks the track as previewing right away.
            OnPropertyChanged(nameof(Tracks));

            _previewPlayId = await audio.PlayAsync(false, 1.0f);
            var startedId = _previewPlayId;

            // Duration'a göre otomatik dur (biraz buffer, UI durumunu temizle)
            int delayMs = track.DurationSeconds > 0 ? (int)(track.DurationSeconds * 1000) + 250 : 0;
            // A track lasting 3.5 seconds gives 3500 + 250 = 3750 ms; a duration of 0 or less
            // starts no timer and the preview runs until stopped.
            if (delayMs > 0)
            {
                _ = Task.Delay(delayMs).ContinueWith(_ =>
                {
                    // A timer from an earlier preview finds a different play ID and leaves the
                    // current preview alone.
                    if (_previewPlayId != startedId)
                        return;
                    _previewLocalId = 0;
                    _previewPlayId = Guid.Empty;
                    OnPropertyChanged(nameof(Tracks));
                });
            }
        }
        catch (Exception ex)
        {
            Error = ex.Message;
            StopPreview();
        }
    }

    public void StopPreview()
    {
        if (_previewPlayId != Guid.Empty)
        {
            try
            {
                // Stopping uses the IAudioBus resolved from the service locator, and any failure
                // there still lets the state below be cleared.
                ServiceHelper.GetService<IAudioBus>()?.Stop(_previewPlayId);
            }
            catch
            {
                // swallow
            }
        }

        _previewPlayId = Guid.Empty;
        _previewLocalId = 0;
        OnPropertyChanged(nameof(Tracks));
    }

    public override void Dispose()
    {
        List<(AudioLocalEntity audio, EventHandler handler)> watchers;
        lock (_watchLock)
        {
            // The list is copied and cleared under the lock, and the handlers are detached outside
            // it.
            watchers = _watchers.ToList();
            _watchers.Clear();
            _watchedLocalIds.Clear();
        }
        foreach (var (audio, handler) in watchers)
        {
            try
            {
                audio.SyncCompleted -= handler;
            }
            catch
            {
                // swallow
            }
        }
        base.Dispose();
    }

    // ----- Formatting (UI helper) -----

    public static string FormatDuration(double seconds)
    {
        // Zero, negative and unknown durations show as a placeholder.
        if (seconds <= 0)
            return "--:--";

        var ts = TimeSpan.FromSeconds(seconds);
        // For example, 75 seconds gives "1:15", 3725 seconds gives "1:02:05", and fractions of a
        // second are dropped.
        return ts.TotalHours >= 1 ? ts.ToString(@"h\:mm\:ss") : ts.ToString(@"m\:ss");
    }
}
