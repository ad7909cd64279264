/*
 * Keeps the device's list of events and the selected event, and moves event settings and their
 * media between the local repository and the cloud. A PeriodicRunner set to 15 seconds asks the
 * API for the user's events and rebuilds ImportEvents. Importing inserts a placeholder entity.
 * GetEventAsync stages the server's settings on it, RunPullMediasAsync downloads each referenced
 * media, and CheckMediasPulled calls AtomicSwap once every file has a local path, which moves the
 * staged settings into the live ones. Selecting an event posts a check that writes cloud ids into
 * settings once local-only media have been pushed. Settings lists are changed under
 * _settingsSyncRoot, the selection under _lockObject, and download bindings under _mediaLock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Repositories;
using GalriVio.Client.SettingsLibrary.Repositories;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Api;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Models.ViewModels;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.VideoProcessorLibrary.Repositories;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using GalriVio.UserDataLibrary.Core.Models.Event;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.UserDataLibrary.Core.Enums;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Models.Dto;

using GalriVio.Client.VideoProcessorLibrary.Models;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.Client.AudioProcessorLibrary.Models;
using GalriVio.Client.AudioProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;

namespace GalriVio.Client.SettingsLibrary.Services;

/// <summary>
/// Raises PropertyChanged only for the two import collections, and only from
/// ProcessGetOwnEventsAsync, inside the UI dispatcher call.
/// </summary>
public class EventManagementService : INotifyPropertyChanged
{
    /// <summary>
    /// Runs ProcessGetOwnEventsAsync for each posted request; every post uses the placeholder id
    /// -1, because that method ignores the request.
    /// </summary>
    private readonly LatestWinsCoalescer<UpdateRequest> _getOwnEventsViewsCoalescer;
    /// <summary>
    /// Runs ProcessCheckEventFileSettingsSyncsAsync; each request carries the LocalId of the event
    /// whose settings should be scanned for media still waiting for a cloud id.
    /// </summary>
    private readonly LatestWinsCoalescer<UpdateRequest> _checkEventFileSettingsSyncsCoalescer;

    private readonly IUiDispatcher _uiDispatcher;

    private readonly EventLocalRepository _eventLocalRepository;
    private readonly ImageFileRepository _imageLocalRepository;
    private readonly VideoFileRepository _videoLocalRepository;
    private readonly IFileSaveService _fileSaveService;
    private readonly IEventStatistics _eventStatistics;
    private readonly ImageProcessorLocalService _imageService;
    private readonly IVideoProcessorService _videoService;
    private readonly AudioProcessorLocalService _audioService;
    private readonly IDeviceLicenseInfoManager _deviceLicenseInfoManager;

    private readonly IAuthReadOnly _auth;
    private readonly IApiClientService _apiClientService;
    /// <summary>
    /// Created in the constructor with a 15 second period and UpdateEventInfo as its callback;
    /// started by StartImportPolling and stopped by StopImportPolling and on logout.
    /// </summary>
    private readonly PeriodicRunner _eventRefresher;

    /// <summary>
    /// Replaced by a fresh repository copy in several methods (SetCurrentEvent, CloseCurrentEvent,
    /// SetNewSettings, AtomicSwap), so callers should read CurrentEvent again rather than hold an
    /// old reference.
    /// </summary>
    private EventLocalEntity? currentEvent;

    public EventLocalRepository Repository => _eventLocalRepository;

    #region Flicker-free otomatik event secimi (last-selected time-stamping)

    /// <summary>
    /// 15000 ms, so an event has to stay selected for 15 seconds before its LastSelectedAtUtc is
    /// saved; picking another event sooner cancels the pending save.
    /// </summary>
    private const int LastSelectedStampDelayMs = 15000;
    /// <summary>
    /// Guarded by _stampGate; holds the source for the one stamp save that may be pending, or null
    /// after CancelPendingLastSelectedStamp.
    /// </summary>
    private CancellationTokenSource? _stampCts;

    /// <summary>
    /// Verilen entity icin debounce'lu stamp gorevini baslatir.
    /// Her yeni event seciminde bir onceki gorev iptal edilir.
    /// </summary>
    private void ScheduleLastSelectedStamp(EventLocalEntity target)
    {
        // Swapping the token source under the lock means two quick selections cannot both keep a
        // live token; only the last one reaches the save.
        CancellationToken token;
        lock (_stampGate)
        {
            _stampCts?.Cancel();
            _stampCts = new CancellationTokenSource();
            token = _stampCts.Token;
        }

        // Runs in the background and is not awaited, so SetCurrentEvent returns at once; any
        // failure is caught here and only traced.
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(LastSelectedStampDelayMs, token).ConfigureAwait(false);
                // The token is checked again after the delay and again on the UI thread, because a
                // newer selection can cancel it between those points.
                if (token.IsCancellationRequested) return;

                await _uiDispatcher.InvokeAsync(() =>
                {
                    if (token.IsCancellationRequested) return;
                    // Saves the entity captured at scheduling time, whose LastSelectedAtUtc was
                    // set in SetCurrentEvent, under the settings lock so it does not run alongside
                    // a settings change.
                    WithCurrentEventSettings(() => Repository.Update(target, true));
                }).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Bu secim daha yeni bir secim tarafindan iptal edildi; onemli degil.
            }
            catch (Exception ex)
            {
                // Only the exception type name is written, so nothing from the message text
                // reaches the trace.
                Trace.WriteLine($"[EVTSTAMP] LastSelectedAtUtc yazilamadi: {ex.GetType().Name}");
            }
        });
    }

    /// <summary>
    /// Called on logout, so a selection made just before logging out is not saved afterwards.
    /// </summary>
    private void CancelPendingLastSelectedStamp()
    {
        lock (_stampGate)
        {
            _stampCts?.Cancel();
            _stampCts = null;
        }
    }

    #endregion

    /// <summary>
    /// Runs the action under _settingsSyncRoot. A C# lock can be re-entered by the thread that
    /// holds it, so calling this from code already inside _settingsSyncRoot does not block.
    /// </summary>
    public void WithCurrentEventSettings(Action action)
    {
        lock (_settingsSyncRoot)
        {
            action();
        }
    }

    /// <summary>
    /// Same lock as the Action overload, but returns the function's result;
    /// ProcessCheckEventFileSettingsSyncsAsync uses it to copy a settings list safely.
    /// </summary>
    public T WithCurrentEventSettings<T>(Func<T> func)
    {
        lock (_settingsSyncRoot)
        {
            return func();
        }
    }

    /// <summary>
    /// Guards the currentEvent field when it is cleared, and the whole of AtomicSwap, so two swaps
    /// for the same event never overlap.
    /// </summary>
    protected readonly object _lockObject = new();
    private readonly object _stampGate = new();
    /// <summary>
    /// Held while settings lists are read or rewritten: in AtomicSwap, SetMediaCloudId,
    /// OnMediaRemoteDeleted, and around repository updates run through WithCurrentEventSettings.
    /// </summary>
    private readonly object _settingsSyncRoot = new();

    /// <summary>
    /// Event and media pairs that already have a PullCompleted handler attached; IsAttached checks
    /// it so a second pull does not attach a second handler. Guarded by _mediaLock and cleared on
    /// login and logout.
    /// </summary>
    private List<FileBindRecord> mediaJunctionRecords = new();
    private readonly object _mediaLock = new();
    /// <summary>
    /// Same role as mediaJunctionRecords for SyncCompleted handlers attached while pushing media;
    /// read by IsPushAttached.
    /// </summary>
    private List<FileBindRecord> mediaPushJunctionRecords = new();

    /// <summary>
    /// Sent as Count in every GetOwnEventsRequest, so at most this many server events are asked for
    /// per poll.
    /// </summary>
    private int GetOwnEventsCount = 500;

    public ObservableCollection<EventImportLocalViewModel> ImportEvents { get; } = new();
    public ObservableCollection<EventImportLocalViewModel> ImportSyncingEvents { get; } = new();

    /// <summary>
    /// Keys that AtomicSwap keeps from the device's own settings instead of taking them from the
    /// staged server copy; set by SetOnlyLocalSettingsKeys.
    /// </summary>
    private readonly List<string> _localKeys = new();

    private readonly List<string> _devicePrivateKeys = new();

    /// <summary>
    /// A key counts as device-owned when it is in either list; the matching is exact and
    /// case-sensitive, as List.Contains on strings uses ordinal equality.
    /// </summary>
    private bool IsDeviceOwnedSettingKey(string key) =>
        _localKeys.Contains(key) || _devicePrivateKeys.Contains(key);

    /// <summary>
    /// The Conditional attributes mean calls to this method are compiled only when DEBUG or
    /// DEVICELOG is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("DEVICELOG")]
    private static void LogDeviceKeys(string message) =>
        System.Diagnostics.Trace.WriteLine(message);

    /// <summary>
    /// -1 means nothing is pending; a login sets it to the id of the most recently selected ready
    /// event, or to 0 when none exists. ConsumePendingAutoSelectId reads it and resets it.
    /// </summary>
    private int _pendingAutoSelectId = -1;
    private readonly object _pendingAutoSelectLock = new();

    public EventManagementService(EventLocalRepository eventLocalRepository,
        IDeviceLicenseInfoManager deviceLicenseInfoManager,
        IFileSaveService fileSaveService,
        ImageFileRepository imageLocalRepository,
        VideoFileRepository videoLocalRepository,
        AudioProcessorLocalService audioService,
        IAuthReadOnly auth,
        IEventStatistics eventStatistics, IApiClientService apiClientService, ImageProcessorLocalService imageService, IVideoProcessorService videoService, IUiDispatcher uiDispatcher, ReferenceBinder? referenceBinder = null)
    {
        _uiDispatcher = uiDispatcher;
        // When a ReferenceBinder is supplied, the event repository is registered under the name
        // "Event"; without one this step is skipped.
        referenceBinder?.RegisterTarget<EventLocalEntity>("Event", eventLocalRepository);
        _eventRefresher = new PeriodicRunner(
            TimeSpan.FromSeconds(15),
            UpdateEventInfo);
        _eventLocalRepository = eventLocalRepository;
        _deviceLicenseInfoManager = deviceLicenseInfoManager;
        _imageLocalRepository = imageLocalRepository;
        _videoLocalRepository = videoLocalRepository;
        _fileSaveService = fileSaveService;
        _eventStatistics = eventStatistics;
        _apiClientService = apiClientService;
        _imageService = imageService;
        _videoService = videoService;
        _audioService = audioService;
        _auth = auth;
        // Subscribing here means every login and logout from now on resets the selection, the
        // import lists and the pending auto-select id.
        _auth.LoginStatusChanged += _auth_LoginStatusChanged;

        // The onError delegate does nothing, so a failed poll leaves the import lists as they were
        // and the next post runs again.
        _getOwnEventsViewsCoalescer = new LatestWinsCoalescer<UpdateRequest>(
            ProcessGetOwnEventsAsync,
            onError: _ => { });

        _checkEventFileSettingsSyncsCoalescer = new LatestWinsCoalescer<UpdateRequest>(
            ProcessCheckEventFileSettingsSyncsAsync,
            onError: _ => { });
    }

    private void _auth_LoginStatusChanged(object? sender, bool e)
    {
        // true is a login and false a logout; both branches clear the import lists and the
        // download bindings so nothing from the previous session remains.
        if (e)
        {
            // New login: drop in-memory selection.
            lock (_lockObject) { currentEvent = null; }
            // Raised with null so listeners drop any view of the previous user's event before new
            // data arrives.
            CurrentEventChanged?.Invoke(this, null);

            // Clear import lists from previous session
            _uiDispatcher.InvokeAsync(() =>
            {
                ImportEvents.Clear();
                ImportSyncingEvents.Clear();
            });

            // Clear media junction records from previous session
            lock (_mediaLock)
            {
                mediaJunctionRecords.Clear();
            }

            // Starts one fetch of the user's events right away, whatever the state of the periodic
            // runner.
            RequestGetOwnEvents();

            // Seed _pendingAutoSelectId with the most recently selected event.
            try
            {
                var localEvents = Repository.GetAll();

                if (_deviceLicenseInfoManager.Current != null && CurrentEvent == null)
                {
                    // Same ordering as GetLastSelectedEvent: LastSelectedAtUtc first, otherwise
                    // UpdatedTime converted to UTC. Deleted events and events still importing are
                    // left out.
                    var eventWithLatestIteration = localEvents
                        .Where(x => !x.Deleted && !x.NotReadyToUse)
                        .OrderByDescending(x => x.LastSelectedAtUtc ?? x.UpdatedTime.ToUniversalTime())
                        .FirstOrDefault();

                    // 0 when no event qualifies, which keeps it apart from the -1 that means
                    // nothing was seeded.
                    var i = eventWithLatestIteration?.LocalId ?? 0;
                    lock (_pendingAutoSelectLock)
                    {
                        _pendingAutoSelectId = i;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        else
        {
            // Polling stops first so no fetch refills the import lists after they are cleared
            // below.
            _eventRefresher.Stop();
            CancelPendingLastSelectedStamp();

            // Close the current event before logging out
            CloseCurrentEvent();

            // Clear import lists on logout
            _uiDispatcher.InvokeAsync(() =>
            {
                ImportEvents.Clear();
                ImportSyncingEvents.Clear();
            });

            // Clear media junction records on logout
            lock (_mediaLock)
            {
                mediaJunctionRecords.Clear();
            }

            lock (_pendingAutoSelectLock)
            {
                _pendingAutoSelectId = -1;
            }
        }
    }

    /// <summary>
    /// Replaces the whole key list instead of adding to it; the previous keys are cleared first.
    /// </summary>
    public void SetOnlyLocalSettingsKeys(List<string> keysList)
    {
        _localKeys.Clear();
        _localKeys.AddRange(keysList);
    }

    /// <summary>Cihaz ozelligi olan keyleri kaydeder.</summary>
    public void SetDevicePrivateSettingsKeys(List<string> keysList)
    {
        // After clearing, a null argument leaves the list empty, so no device-private keys are
        // protected.
        _devicePrivateKeys.Clear();
        if (keysList != null)
            _devicePrivateKeys.AddRange(keysList);
    }

    #region Events import

    /// <summary>
    /// Callback of the PeriodicRunner; it only posts a request, so the actual API call runs through
    /// the coalescer.
    /// </summary>
    private async Task UpdateEventInfo(CancellationToken token)
    {
        RequestGetOwnEvents();
    }

    public void RequestGetOwnEvents()
    {
        _getOwnEventsViewsCoalescer.Post(new UpdateRequest(-1));
    }

    public void StartImportPolling()
    {
        RequestGetOwnEvents();
        // Fetches once at once and then starts the periodic runner.
        _eventRefresher.Start(true);
    }

    public void StopImportPolling()
    {
        _eventRefresher.Stop();
    }

    /// <summary>
    /// The request argument is not read; every run fetches the same list.
    /// </summary>
    private async Task ProcessGetOwnEventsAsync(UpdateRequest r, CancellationToken token)
    {
        var payload = new GalriVio.UserDataLibrary.Core.Models.Event.GetOwnEventsRequest
        {
            Count = GetOwnEventsCount
        };
        var finishedLocalSessionsResponse =
            await _apiClientService.SendPostRequest<GalriVio.UserDataLibrary.Core.Models.Event.GetOwnEventsRequest,
                GalriVio.UserDataLibrary.Core.Models.Event.GetOwnEventResponse>(
                "/userdata/getownEvents", payload);

        // A failed response leaves ImportEvents and ImportSyncingEvents as they were.
        if (!finishedLocalSessionsResponse.Success)
            return;

        var localEvents = Repository.GetAll();

        // Counts as imported only when the local copy has a cloud object, is ready to use and is
        // not deleted. An event still being imported (NotReadyToUse) goes into syncingIds instead.
        var importedCloudIds = localEvents
            .Where(x => x.IsCloudObjectExist && !x.NotReadyToUse && !x.Deleted)
            .Select(x => x.CloudId)
            .ToHashSet();

        var syncingIds = localEvents
            .Where(x => !x.Deleted && x.NotReadyToUse)
            .Select(x => x.CloudId)
            .ToHashSet();

        var mergedList = finishedLocalSessionsResponse.Events
            .Select(x =>
            {
                // The "/" in "dd/MM/yyyy" is .NET's date-separator placeholder, so the shown
                // separator follows the current culture.
                return new EventImportLocalViewModel()
                {
                    CloudId = x.CloudId,
                    Title = x.Name,
                    LicenseId = x.LicenseId,
                    Date = x.UpdatedTime.ToString("dd/MM/yyyy"),
                    IsImported = importedCloudIds.Contains(x.CloudId),
                    IsImporting = syncingIds.Contains(x.CloudId),
                };
            }).ToList();

        var serverCloudIds = finishedLocalSessionsResponse.Events
            .Select(x => x.CloudId)
            .ToList();

        // Imports still in progress locally but missing from the server's reply stay listed as
        // importing, so their progress does not disappear from the UI.
        var syncingOnly = localEvents
            .Where(x => !x.Deleted
                        && x.NotReadyToUse
                        && !serverCloudIds.Contains(x.CloudId))
            .Select(x => new EventImportLocalViewModel()
            {
                CloudId = x.CloudId,
                Title = x.EventName,
                Date = x.UpdatedTime.ToString("dd/MM/yyyy"),
                IsImporting = true,
            })
            .ToList();

        mergedList.AddRange(syncingOnly);

        // The collections are rebuilt in one dispatcher call; every importing item is added to
        // both lists, so ImportSyncingEvents is always a subset of ImportEvents.
        await _uiDispatcher.InvokeAsync(() =>
        {
            ImportEvents.Clear();
            ImportSyncingEvents.Clear();
            foreach (var e in mergedList)
            {
                ImportEvents.Add(e);
                if (e.IsImporting)
                    ImportSyncingEvents.Add(e);
            }
            OnPropertyChanged(nameof(ImportEvents));
            OnPropertyChanged(nameof(ImportSyncingEvents));
        });

        // Waits one more second before returning, after the lists have been updated.
        await Task.Delay(1000);
    }

    #endregion

    public EventLocalEntity? CurrentEvent => currentEvent;

    public event EventHandler<EventLocalEntity?> CurrentEventChanged;
    public event EventHandler<EventLocalEntity?> EventEdited;
    public event EventHandler<EventLocalEntity?> EventImportCompleted;
    public event EventHandler<EventLocalEntity?> EventUpdateCompleted;
    public event EventHandler<EventLocalEntity?> EventDeleteRequested;
    public event EventHandler<EventLocalEntity?> NewEventCreated;
    /// <summary>Raised after an event has been opened (selected as current), to load its linked data.</summary>
    public event EventHandler<EventLocalEntity>? OnEventOpened;
    /// <summary>
    /// Set by CheckMediasPulled: the number of staged media that have a local path and the number
    /// of staged media that have a cloud id, for example 2 of 3.
    /// </summary>
    public int ImportPulledCount { get; private set; }
    public int ImportTotalCount { get; private set; }
    public event EventHandler ImportProgressChanged;

    public event EventHandler<EventCopyArgs>? EventCopied;

    /// <summary>
    /// Returns false only when the id is not in the repository. Otherwise it saves the previous
    /// event, makes the target current and raises CurrentEventChanged and OnEventOpened.
    /// </summary>
    public RepositoryResponse<EventLocalEntity> SetCurrentEvent(int eventId)
    {
        var targetEvent = _eventLocalRepository.GetById(eventId);

        if (targetEvent == null)
        {
            return new RepositoryResponse<EventLocalEntity>(false);
        }

        // Önceki eventin ayarları Repository.Update ile cache + DB güncellenir
        if (CurrentEvent != null)
        {
            // The previous event is read again from the repository before it is saved, so the save
            // writes the repository's copy and not a possibly older in-memory one.
            currentEvent = _eventLocalRepository.GetById(CurrentEvent?.LocalId ?? 0);
            WithCurrentEventSettings(() => Repository.Update(CurrentEvent));
        }

        // Aynı event zaten seçiliyse hiçbir şey yapma (boş değer gelmesin diye yukarıda önceki eventin kaydediliyor)
        if (CurrentEvent != null && CurrentEvent.LocalId == targetEvent.LocalId)
        {
            // Picking the event that is already current returns success without raising events or
            // scheduling a new stamp.
            return new RepositoryResponse<EventLocalEntity>(true) { ResponseObject = targetEvent };
        }


        currentEvent = targetEvent;
        // Set in memory at once so ordering works now; ScheduleLastSelectedStamp saves it only if
        // the selection lasts 15 seconds.
        currentEvent.LastSelectedAtUtc = DateTime.UtcNow;
        ScheduleLastSelectedStamp(currentEvent);

        // Posts a scan of this event's file settings so that media still waiting for a cloud id
        // get push handlers.
        CheckEventFileSettingsSyncs(currentEvent);

        CurrentEventChanged?.Invoke(this, targetEvent);
        OnEventOpened?.Invoke(this, targetEvent);
        return new RepositoryResponse<EventLocalEntity>(true) { ResponseObject = targetEvent };
    }

    /// <summary>
    /// Throws ArgumentNullException for a null input. When EventToCopyFromLocalId names an existing
    /// event, its settings are copied and EventCopied is raised; otherwise NewEventCreated is
    /// raised.
    /// </summary>
    public EventLocalEntity? CreateNewEvent(CreateNewEventInput createNewEventInput, string licenceId)
    {
        EventLocalEntity? copyFromEvent = null;


        if (createNewEventInput == null)
        {
            throw new ArgumentNullException(nameof(createNewEventInput), "CreateNewEventInput cannot be null");
        }


        if (createNewEventInput.EventToCopyFromLocalId != null)
        {
            copyFromEvent =
                _eventLocalRepository.GetById(createNewEventInput.EventToCopyFromLocalId.Value);
        }


        var newEvent = new EventLocalEntity()
        {
            EventMotto = createNewEventInput.EventInformation.EventMotto,
            EventName = createNewEventInput.EventInformation.EventName,
            GeneratedTime = DateTime.UtcNow,
            UpdatedTime = DateTime.UtcNow,
            CurrentSyncStatus = SyncStatus.LocalOnly,
            OutputOrientation = createNewEventInput.OutputOrientation,
            EventTypeSelection = createNewEventInput.EventTypeSelection ?? new EventTypeSelection { ClassicPhoto = true }
        };

        if (copyFromEvent != null)
        {
            // Each SettingEntry is cloned by Key, Value and Type, so later changes to the copy do
            // not change the source event's entries. A source with null Settings gives an empty
            // list.
            newEvent.Settings = copyFromEvent.Settings?
                .Select(s => new SettingEntry { Key = s.Key, Value = s.Value, Type = s.Type })
                .ToList() ?? new List<SettingEntry>();
        }

        var response = _eventLocalRepository.Insert(newEvent);

        // An EventToCopyFromLocalId that is not found leaves copyFromEvent null, so the event is
        // created empty and reported as new rather than copied.
        if(copyFromEvent != null)
        {
            EventCopied?.Invoke(this, new EventCopyArgs(copyFromEvent, response.ResponseObject));
        }
        else
        {
            NewEventCreated?.Invoke(this, response.ResponseObject);
        }

        return response.ResponseObject;
    }

    public List<EventLocalEntity> GetEventsList()
    {
        return _eventLocalRepository.GetAll();
    }

    /// <summary>
    /// Reads and resets in one locked step, so only the first caller after a login gets the seeded
    /// id and later calls get -1.
    /// </summary>
    public int ConsumePendingAutoSelectId()
    {
        lock (_pendingAutoSelectLock)
        {
            var id = _pendingAutoSelectId;
            _pendingAutoSelectId = -1;
            return id;
        }
    }

    /// <summary>
    /// Son secilen (hazir, silinmemis) event'i LastSelectedAtUtc'a gore
    /// dondurur. Hicbiri yoksa null.
    /// </summary>
    public EventLocalEntity? GetLastSelectedEvent()
    {
        List<EventLocalEntity> allEvents;
        try
        {
            // A repository failure returns null, the same answer as when no event qualifies.
            allEvents = _eventLocalRepository.GetAll()?.ToList() ?? new List<EventLocalEntity>();
        }
        catch
        {
            return null;
        }

        return allEvents
            .Where(x => !x.Deleted && !x.NotReadyToUse)
            .OrderByDescending(x => x.LastSelectedAtUtc ?? x.UpdatedTime.ToUniversalTime())
            .FirstOrDefault();
    }

    public long CountEvents()
    {
        // Without a current device licence the count is 0, even if the repository holds events.
        return _deviceLicenseInfoManager.Current == null ? 0 : _eventLocalRepository.CountAll();
    }

    /// <summary>
    /// Bir event'i kopyalar. Kaynak event'in tüm ayarları (SettingEntry'ler) hedef event'e taşınır.
    /// </summary>
    public EventLocalEntity? DuplicateEvent(int eventLocalId)
    {
        var source = _eventLocalRepository.GetById(eventLocalId);
        if (source == null)
        {
            return null;
        }

        // Falls back to an empty string when any part of the licence chain is missing.
        var userId = _deviceLicenseInfoManager?.Current?.LicenseData?.User?.Id ?? string.Empty;

        // CreateNewEvent reads only EventName and EventMotto from EventInformation, so for example
        // "Party" is copied as "Party - Copy" and the settings come from EventToCopyFromLocalId.
        var input = new CreateNewEventInput
        {
            EventInformation = new EventInfo
            {
                EventName = source.EventName + " - Copy",
                EventMotto = source.EventMotto,
                CreatedTime = DateTime.Now,
                LastActivityTime = DateTime.Now
            },
            EventToCopyFromLocalId = source.LocalId,
            OutputOrientation = source.OutputOrientation,
            EventTypeSelection = source.EventTypeSelection ?? new GalriVio.Client.SettingsLibrary.Models.EventTypeSelection { ClassicPhoto = true }
        };

        return CreateNewEvent(input, userId);
    }

    /// <summary>
    /// Event'in ad/motto bilgisini edit input ile değiştirir.
    /// </summary>
    public EventLocalEntity? EditEventInfo(int eventLocalId, EventInfo newInfo)
    {
        var eventToEdit = _eventLocalRepository.GetById(eventLocalId);
        if (eventToEdit == null)
        {
            return null;
        }

        // When both name and motto are unchanged, the entity is returned as it is: no save, no
        // status change and no EventEdited.
        if (eventToEdit.EventMotto == newInfo.EventMotto && eventToEdit.EventName == newInfo.EventName)
        {
            return eventToEdit;
        }

        eventToEdit.EventMotto = newInfo.EventMotto;
        eventToEdit.EventName = newInfo.EventName;
        // Any real edit marks the event LocalChanged, including one that was Synced.
        eventToEdit.CurrentSyncStatus = SyncStatus.LocalChanged;

        WithCurrentEventSettings(() => _eventLocalRepository.Update(eventToEdit));

        EventEdited?.Invoke(this, eventToEdit);

        return eventToEdit;
    }

    /// <summary>
    /// Does nothing when no event is selected, or when the selected event is no longer in the
    /// repository. Otherwise it saves the event as LocalChanged, clears the selection and raises
    /// CurrentEventChanged with null.
    /// </summary>
    public void CloseCurrentEvent()
    {
        if (currentEvent == null)
        {
            return;
        }

        currentEvent =
            _eventLocalRepository.GetById(currentEvent?.LocalId ?? 0);

        if (currentEvent == null)
        {
            return;
        }

        currentEvent.CurrentSyncStatus = SyncStatus.LocalChanged;
        WithCurrentEventSettings(() => _eventLocalRepository.Update(currentEvent));

        lock (_lockObject)
        {
            currentEvent = null;
        }
        CurrentEventChanged?.Invoke(this, null);
    }

    /// <summary>
    /// Replaces the whole settings list of the current event. Only a Synced event becomes
    /// LocalChanged; any other status, such as PullSyncing, is kept.
    /// </summary>
    public void SetNewSettings(List<SettingEntry> settingEntries)
    {
        if (currentEvent == null) return;

        var settingsEvent = _eventLocalRepository.GetById(currentEvent?.LocalId ?? 0);
        if (settingsEvent == null) return;

        settingsEvent.Settings = settingEntries;

        if (settingsEvent.CurrentSyncStatus == SyncStatus.Synced)
        {
            settingsEvent.CurrentSyncStatus = SyncStatus.LocalChanged;
        }

        _eventLocalRepository.Update(settingsEvent);

        currentEvent = settingsEvent;
    }

    public void DeleteAllEvents()
    {
        // The current event is closed first, so its save happens before the repository is cleared.
        CloseCurrentEvent();
        _eventLocalRepository.ClearRepository();
    }

    public void DeleteEvent(int eventLocalId)
    {
        if (currentEvent != null)
        {
            // Closing first saves the event and raises CurrentEventChanged with null before it is
            // removed.
            if (currentEvent?.LocalId == eventLocalId)
            {
                CloseCurrentEvent();
            }
        }
        var eventEntity = _eventLocalRepository.GetById(eventLocalId);

        // Raised before the delete, so handlers still see the entity; it is null when the id was
        // not found.
        EventDeleteRequested?.Invoke(this, eventEntity);

        _eventLocalRepository.Delete(eventEntity);
    }

    public List<EventLocalEntity> GetArchivedEvents()
    {
        return _eventLocalRepository.GetAllExceptBy(CurrentEvent?.LocalId);
    }

    public EventLocalEntity? GetById(int eventLocalId)
    {
        return _eventLocalRepository.GetById(eventLocalId);
    }

    public List<string> GetMediaPathsForEvent(int eventLocalId)
    {
        return new List<string>();
    }

    public async Task<bool> ExportEventAsZipAsync(int eventLocalId)
    {
        try
        {
            var eventEntity = _eventLocalRepository.GetById(eventLocalId);
            var mediaPaths = new List<string>();

            // Only media that the statistics service reports as successful results are exported;
            // entries whose record is missing, whose path is empty or whose file is gone are
            // skipped.
            foreach (var media in _eventStatistics.GetSuccessfullResultMedias(eventLocalId))
            {
                if (media == null) { continue; }

                if (media.MediaType == MediaType.Image)
                {
                    var image = _imageLocalRepository.GetById(media.LocalId);
                    if (image != null && !string.IsNullOrEmpty(image.LocalPath) && FileHelper.Exists(image.LocalPath))
                    {
                        mediaPaths.Add(image.LocalPath);
                    }
                }
                else if (media.MediaType == MediaType.Video)
                {
                    var video = _videoLocalRepository.GetById(media.LocalId);
                    if (video != null && !string.IsNullOrEmpty(video.LocalPath) && FileHelper.Exists(video.LocalPath))
                    {
                        mediaPaths.Add(video.LocalPath);
                    }
                }
            }

            using var memoryStream = new MemoryStream();
            // leaveOpen is true so the MemoryStream remains usable after the archive is disposed,
            // which writes the zip's central directory; the stream is then rewound and saved.
            using (var zipArchive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
            {
                foreach (var path in mediaPaths)
                {
                    if (FileHelper.Exists(path))
                    {
                        zipArchive.CreateEntryFromFile(path, Path.GetFileName(path));
                    }
                }

                // An event with no exportable media still gets a zip, holding one UTF-8 text entry
                // with the id and export time.
                if (!mediaPaths.Any())
                {
                    var entry = zipArchive.CreateEntry("Event_Bilgisi.txt");
                    using var writer = new StreamWriter(entry.Open(), Encoding.UTF8);
                    await writer.WriteLineAsync($"Event ID: {eventLocalId}");
                    await writer.WriteLineAsync($"Export Tarihi: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                    await writer.WriteLineAsync("Medya Dosyası: Bu event'e ait (henüz) medya dosyası bulunamadı.");
                }
            }

            memoryStream.Position = 0;
            // An id that is not in the repository throws here, and the catch below turns that into
            // false.
            var fileName = $"{SanitizeFileName(eventEntity!.EventName)}.zip";
            var result = await _fileSaveService.SaveAsync(fileName, memoryStream);
            return result.IsSuccessful;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Dışarıdan gelen Stream'i (PDF vb.) dosya kaydetme servisi ile kaydeder.</summary>
    public async Task<bool> SaveExportFileAsync(string fileName, Stream content)
    {
        try
        {
            // A seekable stream is rewound so the save starts at the first byte; a non-seekable
            // one is saved from its current position.
            if (content.CanSeek) content.Position = 0;
            var result = await _fileSaveService.SaveAsync(SanitizeFileName(fileName), content);
            return result.IsSuccessful;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[EXPORT] save failed: {ex.GetType().Name}");
            return false;
        }
    }

    private static string SanitizeFileName(string fileName)
    {
        // Splits on each invalid file-name character and joins with "_", so "A/B" becomes "A_B";
        // which characters are invalid depends on the platform.
        return string.Join("_", fileName.Split(Path.GetInvalidFileNameChars()));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Downloads every media referenced by the event's staged settings. When none is referenced,
    /// the swap runs at once; otherwise it runs later from CheckMediasPulled once every download
    /// has a local path.
    /// </summary>
    public async Task RunPullMediasAsync(EventLocalEntity? entity)
    {
        var medias = GetEntityStagingMedias(entity!);
        if (medias.Count == 0)
        {
            AtomicSwap(entity!.LocalId);
            return;
        }

        var anyFailed = false;

        foreach (var m in medias)
        {
            // Each media type goes to its own service; a type other than image, video or audio is
            // skipped.
            if (m.MediaType == FileType.Image)
            {
                var result = await _imageService.ImportFromCloudByCloudIdAsync(
                    m.CloudId,
                    true, false);

                // A failed import is noted and the loop carries on, so one bad file does not stop
                // the other downloads.
                if (!result.Success)
                {
                    anyFailed = true;
                    continue;
                }

                AttachImageDownloadSyncHandler(result.Image, entity.LocalId);
                continue;
            }

            if (m.MediaType == FileType.Video)
            {
                var result = await _videoService.ImportFromCloudByCloudIdAsync(
                    m.CloudId, true);

                if (!result.Success)
                {
                    anyFailed = true;
                    continue;
                }

                AttachVideoDownloadSyncHandler(result.Video, entity.LocalId);
                continue;
            }

            if (m.MediaType == FileType.Audio)
            {
                var result = await _audioService.ImportFromCloudByCloudIdAsync(
                    m.CloudId, true);

                if (!result.Success)
                {
                    anyFailed = true;
                    continue;
                }

                AttachAudioDownloadSyncHandler(result.Audio, entity.LocalId);
            }
        }

        if (anyFailed)
        {
            // Set only after every media has been tried, which puts the event back to RemoteOnly.
            entity.CurrentSyncStatus = SyncStatus.RemoteOnly;
            Repository.Update(entity, skipChangeTracking: false);
        }
    }

    /// <summary>
    /// Copies the list, retrying on InvalidOperationException or ArgumentException: attempts 0 and
    /// 1 yield and retry, and the third failure (attempt 2) leaves the exception filter and is
    /// thrown. A null source gives an empty list.
    /// </summary>
    private static List<SettingEntry> SnapshotSettings(List<SettingEntry>? source)
    {
        if (source == null) return new List<SettingEntry>();
        var attempt = 0;
        while (true)
        {
            try
            {
                return new List<SettingEntry>(source);
            }
            catch (Exception ex) when ((ex is InvalidOperationException || ex is ArgumentException) && attempt < 2)
            {
                Thread.Yield();
            }
            attempt++;
        }
    }

    /// <summary>
    /// Reads the staged settings, not the live ones, and returns one item per referenced media that
    /// has a cloud id, including audio tracks from the staged session playlist.
    /// </summary>
    private List<FileInfoDtoModel> GetEntityStagingMedias(EventLocalEntity entity)
    {
        var medias = new List<FileInfoDtoModel>();

        void AddIfPullable(FileSettingEntry? entry)
        {
            if (entry == null || string.IsNullOrEmpty(entry.CloudId)) return;
            medias.Add(new FileInfoDtoModel
            {
                CloudId = entry.CloudId,
                MediaType = entry.Type,
                IsToggled = entry.IsToggled
            });
        }

        var settingsSnapshot = SnapshotSettings(entity.StagingSettings?.Settings);

        // Tekil medya ayarları (örn: LogoMedia).
        foreach (var setting in settingsSnapshot.Where(IsSingleFileSetting))
        {
            try
            {
                // A setting whose JSON cannot be read is skipped by the empty catch, so it adds
                // nothing to the list.
                var media = JsonConvert.DeserializeObject<FileSettingEntry>(setting.Value);
                NormalizeAudioSettingType(media);
                AddIfPullable(media);
            }
            catch (Exception)
            {
            }
        }

        // Çoklu medya listesi ayarları (örn: BackgroundMedias).
        foreach (var listSetting in settingsSnapshot.Where(IsFileSettingList))
        {
            var mediaList = ReadFileSettingList(listSetting);
            foreach (var media in mediaList)
            {
                AddIfPullable(media);
            }
        }

        medias.AddRange(GetPlaylistStagingMedias(entity));
        return medias;
    }

    /// <summary>
    /// Works on the live settings after the swap: tracks with a cloud id get the local audio id for
    /// that cloud id, or -1 if none exists; tracks without one keep their id only if the same row
    /// existed on this device before.
    /// </summary>
    private void ResolvePlaylistLocalIds(EventLocalEntity entity, HashSet<string> ownPlaylistRows)
    {
        try
        {
            var playlistSetting = entity.Settings?.FirstOrDefault(x => x.Key == "SessionPlaylist");
            if (playlistSetting == null || string.IsNullOrWhiteSpace(playlistSetting.Value))
            {
                return;
            }

            var playlist = JsonConvert.DeserializeObject<SessionPlaylistSettings>(playlistSetting.Value);
            if (playlist?.Tracks == null || playlist.Tracks.Count == 0)
            {
                return;
            }

            var changed = false;
            foreach (var track in playlist.Tracks)
            {
                if (track == null) continue;

                if (string.IsNullOrEmpty(track.CloudId))
                {
                    // ownPlaylistRows was taken before the swap; a local-only row that was not in
                    // it came from another device, so its LocalId is set to -1.
                    if (!ownPlaylistRows.Contains(PlaylistRowKey(track)) && track.LocalId != -1)
                    {
                        track.LocalId = -1;
                        changed = true;
                    }
                }
                else
                {
                    var audio = _audioService.Repository.GetByCloudId(track.CloudId);
                    var localId = audio.Success ? audio.ResponseObject.LocalId : -1;
                    if (track.LocalId != localId)
                    {
                        track.LocalId = localId;
                        changed = true;
                    }
                }
            }

            if (changed)
            {
                // Written back only when at least one track changed, so an unchanged playlist
                // keeps its stored JSON string.
                playlistSetting.Value = JsonConvert.SerializeObject(playlist);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Returns the row keys of the playlist as it was before the swap; missing, empty or unreadable
    /// JSON gives an empty set.
    /// </summary>
    private static HashSet<string> SnapshotPlaylistRows(List<SettingEntry>? settings)
    {
        var rows = new HashSet<string>(StringComparer.Ordinal);
        try
        {
            var playlistSetting = settings?.FirstOrDefault(x => x.Key == "SessionPlaylist");
            if (playlistSetting == null || string.IsNullOrWhiteSpace(playlistSetting.Value))
            {
                return rows;
            }

            var playlist = JsonConvert.DeserializeObject<SessionPlaylistSettings>(playlistSetting.Value);
            if (playlist?.Tracks == null)
            {
                return rows;
            }

            foreach (var track in playlist.Tracks)
            {
                if (track != null)
                {
                    rows.Add(PlaylistRowKey(track));
                }
            }
        }
        catch
        {
        }
        return rows;
    }

    private static string PlaylistRowKey(PlaylistTrack track)
    {
        // Joins LocalId and Name with "|", for example LocalId 5 and Name "Intro" give "5|Intro".
        return track.LocalId + "|" + track.Name;
    }

    private List<FileInfoDtoModel> GetPlaylistStagingMedias(EventLocalEntity entity)
    {
        var medias = new List<FileInfoDtoModel>();
        try
        {
            var playlistSetting = entity.StagingSettings?.Settings?.FirstOrDefault(x => x.Key == "SessionPlaylist");
            if (playlistSetting == null || string.IsNullOrWhiteSpace(playlistSetting.Value))
            {
                return medias;
            }

            var playlist = JsonConvert.DeserializeObject<SessionPlaylistSettings>(playlistSetting.Value);
            if (playlist?.Tracks == null)
            {
                return medias;
            }

            foreach (var track in playlist.Tracks)
            {
                // Only tracks with a cloud id can be downloaded; null tracks and local-only tracks
                // are skipped, and each one found is returned as audio.
                if (!string.IsNullOrEmpty(track?.CloudId))
                {
                    medias.Add(new FileInfoDtoModel
                    {
                        CloudId = track.CloudId,
                        MediaType = FileType.Audio,
                        IsToggled = true
                    });
                }
            }
        }
        catch (Exception)
        {
        }
        return medias;
    }

    /// <summary>
    /// If the image already has a local path, the readiness check runs at once. Otherwise a
    /// PullCompleted handler waits for a non-empty LocalPath, removes itself and runs the check.
    /// </summary>
    private void AttachImageDownloadSyncHandler(ImageLocalEntity image, int entityLocalId)
    {
        var entity = _eventLocalRepository.GetById(entityLocalId);
        if (entity == null)
            return;

        // Media already on disk: nothing to wait for -> straight to available-check.
        if (!string.IsNullOrEmpty(image.LocalPath))
        {
            CheckMediasPulled(entityLocalId);
            return;
        }

        // A pair already in mediaJunctionRecords has a handler attached, so it is not attached
        // again.
        if (IsAttached(entityLocalId, FileType.Image, image.LocalId))
            return;

        EventHandler? h = null;
        h = (sender, e) =>
        {
            if (sender is ImageLocalEntity imageToAttach &&
                !string.IsNullOrEmpty(imageToAttach.LocalPath))
            {
                imageToAttach.PullCompleted -= h;
                CheckMediasPulled(entityLocalId);
            }
        };

        // The record is added before the handler is attached, so a second call reaching IsAttached
        // finds the record.
        AddMediaRecord(new FileBindRecord(entityLocalId, FileType.Image, image.LocalId));
        image.PullCompleted += h;
    }

    private void AttachAudioDownloadSyncHandler(AudioLocalEntity audio, int entityLocalId)
    {
        var entity = _eventLocalRepository.GetById(entityLocalId);
        if (entity == null)
            return;

        if (!string.IsNullOrEmpty(audio.LocalPath))
        {
            CheckMediasPulled(entityLocalId);
            return;
        }

        if (IsAttached(entityLocalId, FileType.Audio, audio.LocalId))
            return;

        EventHandler? h = null;
        h = (sender, e) =>
        {
            if (sender is AudioLocalEntity audioToAttach &&
                !string.IsNullOrEmpty(audioToAttach.LocalPath))
            {
                audioToAttach.PullCompleted -= h;
                CheckMediasPulled(entityLocalId);
            }
        };

        AddMediaRecord(new FileBindRecord(entityLocalId, FileType.Audio, audio.LocalId));
        audio.PullCompleted += h;
    }

    private void AttachVideoDownloadSyncHandler(VideoLocalEntity video, int entityLocalId)
    {
        var entity = _eventLocalRepository.GetById(entityLocalId);
        if (entity == null)
            return;

        if (!string.IsNullOrEmpty(video.LocalPath))
        {
            CheckMediasPulled(entityLocalId);
            return;
        }

        if (IsAttached(entityLocalId, FileType.Video, video.LocalId))
            return;

        EventHandler? h = null;
        h = (sender, e) =>
        {
            if (sender is VideoLocalEntity videoToAttach &&
                !string.IsNullOrEmpty(videoToAttach.LocalPath))
            {
                videoToAttach.PullCompleted -= h;
                CheckMediasPulled(entityLocalId);
            }
        };

        AddMediaRecord(new FileBindRecord(entityLocalId, FileType.Video, video.LocalId));
        video.PullCompleted += h;
    }

    /// <summary>
    /// Acts only on events in PullSyncing. It counts the staged media whose local record has a
    /// path, publishes the progress, and swaps once none is missing.
    /// </summary>
    private void CheckMediasPulled(int entityLocalId)
    {
        var entity = _eventLocalRepository.GetById(entityLocalId);

        if (entity == null)
        {
            return;
        }

        if (entity.CurrentSyncStatus != SyncStatus.PullSyncing)
        {
            return;
        }

        var medias = GetEntityStagingMedias(entity);
        var allReady = true;
        var pulled = 0;
        var problems = new List<string>();

        foreach (var m in medias)
        {
            // Staged media without a cloud id are not counted as pulled or missing, matching the
            // total computed below.
            if (string.IsNullOrEmpty(m.CloudId))
            {
                continue;
            }

            if (m.MediaType == FileType.Image)
            {
                var image = _imageService.Repository.GetByCloudId(m.CloudId);
                if (!image.Success)
                {
                    allReady = false;
                    problems.Add($"Img(cid={m.CloudId} noEntity)");
                }
                else if (!string.IsNullOrEmpty(image.ResponseObject.LocalPath))
                {
                    pulled++;
                }
                else
                {
                    allReady = false;
                    problems.Add($"Img(cid={m.CloudId} lid={image.ResponseObject.LocalId} status={image.ResponseObject.CurrentSyncStatus} noLocalPath)");
                }
            }
            else if (m.MediaType == FileType.Video)
            {
                var video = _videoService.Repository.GetByCloudId(m.CloudId);
                if (!video.Success)
                {
                    allReady = false;
                    problems.Add($"Vid(cid={m.CloudId} noEntity)");
                }
                else if (!string.IsNullOrEmpty(video.ResponseObject.LocalPath))
                {
                    pulled++;
                }
                else
                {
                    allReady = false;
                    problems.Add($"Vid(cid={m.CloudId} lid={video.ResponseObject.LocalId} status={video.ResponseObject.CurrentSyncStatus} noLocalPath)");
                }
            }
            else if (m.MediaType == FileType.Audio)
            {
                var audio = _audioService.Repository.GetByCloudId(m.CloudId);
                if (!audio.Success)
                {
                    allReady = false;
                    problems.Add($"Aud(cid={m.CloudId} noEntity)");
                }
                else if (!string.IsNullOrEmpty(audio.ResponseObject.LocalPath))
                {
                    pulled++;
                }
                else
                {
                    allReady = false;
                    problems.Add($"Aud(cid={m.CloudId} lid={audio.ResponseObject.LocalId} status={audio.ResponseObject.CurrentSyncStatus} noLocalPath)");
                }
            }
        }

        // For example 3 staged media with cloud ids and 2 found with a local path give
        // ImportPulledCount 2, ImportTotalCount 3 and no swap.
        var total = medias.Count(m => !string.IsNullOrEmpty(m.CloudId));
        ImportPulledCount = pulled;
        ImportTotalCount = total;
        ImportProgressChanged?.Invoke(this, EventArgs.Empty);

        if (!allReady)
        {
            return;
        }
        AtomicSwap(entity.LocalId);
    }

    /// <summary>
    /// "RenderMusic" and any key starting with "Voice", such as "VoiceIntro", are treated as audio
    /// whatever type their JSON states.
    /// </summary>
    private static bool IsAudioOnlySettingKey(string key) =>
        key == "RenderMusic" || (key != null && key.StartsWith("Voice", StringComparison.Ordinal));

    private static void NormalizeAudioSettingType(FileSettingEntry? entry)
    {
        if (entry != null && entry.Type != FileType.Audio && IsAudioOnlySettingKey(entry.Key))
        {
            entry.Type = FileType.Audio;
        }
    }

    /// <summary>
    /// A setting whose Type string mentions FileSettingEntry but does not start with
    /// System.Collections.Generic.List holds a single file entry.
    /// </summary>
    private static bool IsSingleFileSetting(SettingEntry s) =>
        s?.Type != null && s.Type.Contains("FileSettingEntry") && !IsFileSettingList(s);

    /// <summary>
    /// A Type that starts with "System.Collections.Generic.List" and mentions FileSettingEntry
    /// holds a JSON list of file entries.
    /// </summary>
    private static bool IsFileSettingList(SettingEntry s) =>
        s?.Type != null && s.Type.StartsWith("System.Collections.Generic.List", StringComparison.Ordinal) &&
        s.Type.Contains("FileSettingEntry");

    /// <summary>
    /// Null items are removed and audio-only keys normalised; empty, null or unreadable JSON gives
    /// an empty list.
    /// </summary>
    private static List<FileSettingEntry> ReadFileSettingList(SettingEntry setting)
    {
        try
        {
            var list = JsonConvert.DeserializeObject<List<FileSettingEntry>>(setting.Value);
            if (list == null) return new List<FileSettingEntry>();
            list.RemoveAll(x => x == null);
            foreach (var entry in list)
            {
                NormalizeAudioSettingType(entry);
            }
            return list;
        }
        catch (Exception)
        {
            return new List<FileSettingEntry>();
        }
    }

    /// <summary>
    /// Writes the JSON to the given setting and also to the live setting with the same key when
    /// that is a different object, so staged and live copies stay equal.
    /// </summary>
    private static void WriteFileSettingList(EventLocalEntity entity, SettingEntry setting, List<FileSettingEntry> list)
    {
        var json = JsonConvert.SerializeObject(list);
        setting.Value = json;

        var live = entity.Settings?.Find(x => x.Key == setting.Key);
        if (live != null && !ReferenceEquals(live, setting))
        {
            live.Value = json;
        }
    }

    /// <summary>
    /// Staging ayarlarını aktif ayarlara taşır; cihaz-sahipli keyler korunur,
    /// medya referansları local id'lere eşlenir ve staging bilgileri temizlenir.
    /// </summary>
    private void AtomicSwap(int entityLocalId)
    {
        lock (_lockObject)
        {
            var entity = Repository.GetById(entityLocalId);
            if (entity == null)
            {
                return;
            }

            // Both StagingSettings and StagingServerVersion are needed; if either is missing there
            // is nothing to apply.
            if (entity.StagingSettings == null || !entity.StagingServerVersion.HasValue)
            {
                // A placeholder from ImportEventByCloudIdAsync becomes ready and Synced, and
                // EventImportCompleted is raised.
                if (entity.NotReadyToUse)
                {
                    entity.NotReadyToUse = false;
                    entity.CurrentSyncStatus = SyncStatus.Synced;
                    Repository.Update(entity, skipChangeTracking: false);
                    Repository.MarkAsPulled(entity);
                    EventImportCompleted?.Invoke(this, entity);
                    return;
                }

                Repository.MarkAsPulled(entity);
                return;
            }

            lock (_settingsSyncRoot)
            {
                // Device-owned settings and the current playlist rows are captured before
                // UpdateCurrentParameters, because that call works from the staged copy.
                var deviceOwnedSettings = entity.Settings?
                    .Where(setting => IsDeviceOwnedSettingKey(setting.Key))
                    .ToList() ?? new List<SettingEntry>();
                var ownPlaylistRows = SnapshotPlaylistRows(entity.Settings);

                entity.UpdateCurrentParameters(entity.StagingSettings);
                if (entity.Settings == null)
                {
                    entity.Settings = new List<SettingEntry>();
                }

                // Removing the device-owned keys and then adding the saved entries keeps this
                // device's values and leaves one entry per key.
                entity.Settings.RemoveAll(setting => IsDeviceOwnedSettingKey(setting.Key));
                entity.Settings.AddRange(deviceOwnedSettings);

                var stagingSettings = entity.StagingSettings?.Settings ?? new List<SettingEntry>();

                foreach (var fileSetting in stagingSettings.Where(IsSingleFileSetting))
                {
                    try
                    {
                        var settingEntry = JsonConvert.DeserializeObject<FileSettingEntry>(fileSetting.Value);
                        NormalizeAudioSettingType(settingEntry);
                        // The remapped JSON is written to the staged setting and to the live
                        // setting with the same key.
                        RemapEntry(settingEntry);
                        var json = JsonConvert.SerializeObject(settingEntry);
                        fileSetting.Value = json;
                        var live = entity.Settings.Find(x => x.Key == fileSetting.Key);
                        if (live != null)
                        {
                            live.Value = json;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                foreach (var listSetting in stagingSettings.Where(IsFileSettingList))
                {
                    var list = ReadFileSettingList(listSetting);
                    if (list.Count == 0) continue;
                    foreach (var fileEntry in list)
                    {
                        RemapEntry(fileEntry);
                    }
                    WriteFileSettingList(entity, listSetting, list);
                }

                ResolvePlaylistLocalIds(entity, ownPlaylistRows);
            }

            // A missing staged version would give 0, but this point is reached only when
            // StagingServerVersion has a value.
            entity.ActiveServerVersion = entity.StagingServerVersion ?? 0;
            entity.ActiveServerUpdatedAtUtc = entity.StagingServerUpdatedAtUtc.Value;
            entity.UpdatedTime = entity.ActiveServerUpdatedAtUtc;

            entity.StagingSettings = null;
            entity.StagingServerVersion = null;
            entity.StagingServerUpdatedAtUtc = null;
            // Read before NotReadyToUse is cleared; it decides below whether this was a first
            // import or an update.
            var wasNotReady = entity.NotReadyToUse;
            entity.CurrentSyncStatus = SyncStatus.Synced;
            entity.NotReadyToUse = false;

            WithCurrentEventSettings(() => Repository.Update(entity, skipChangeTracking: false));
            Repository.MarkAsPulled(entity);

            if (currentEvent != null)
            {
                if (currentEvent?.LocalId == entityLocalId)
                {
                    // Points the selection at the swapped entity so CurrentEvent shows the new
                    // settings.
                    currentEvent = entity;
                }
            }

            if (wasNotReady)
                EventImportCompleted?.Invoke(this, entity);
            else
                EventUpdateCompleted?.Invoke(this, entity);
        }

        // An entry without a cloud id and a positive LocalId gets -1. An entry with a cloud id
        // gets the local id found for it, or keeps its LocalId when none is found.
        void RemapEntry(FileSettingEntry? entry)
        {
            if (entry == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(entry.CloudId))
            {
                if (entry.LocalId > 0)
                {
                    entry.LocalId = -1;
                }
                return;
            }

            if (entry.Type == FileType.Image)
            {
                var image = _imageService.Repository.GetByCloudId(entry.CloudId);
                if (image.Success)
                {
                    entry.LocalId = image.ResponseObject.LocalId;
                }
            }
            else if (entry.Type == FileType.Video)
            {
                var video = _videoService.Repository.GetByCloudId(entry.CloudId);
                if (video.Success)
                {
                    entry.LocalId = video.ResponseObject.LocalId;
                }
            }
            else if (entry.Type == FileType.Audio)
            {
                var audio = _audioService.Repository.GetByCloudId(entry.CloudId);
                if (audio.Success)
                {
                    entry.LocalId = audio.ResponseObject.LocalId;
                }
            }
        }
    }

    private bool IsAttached(int eventLocalId, FileType type, int mediaLocalId)
    {
        lock (_mediaLock)
        {
            return mediaJunctionRecords.Exists(x =>
                x.EntityLocalId == eventLocalId &&
                x.MediaLocalId == mediaLocalId &&
                x.Type == type);
        }
    }

    private void AddMediaRecord(FileBindRecord record)
    {
        lock (_mediaLock)
        {
            mediaJunctionRecords.Add(record);
        }
    }

    #region Events delete handling

    /// <summary>
    /// Called when a media's cloud object is deleted; every event's live and staged settings and
    /// playlists are cleared of references to that cloud id.
    /// </summary>
    public void OnMediaRemoteDeleted(string cloudId)
    {
        if (string.IsNullOrEmpty(cloudId)) return;

        List<EventLocalEntity> allEvents;
        try
        {
            allEvents = Repository.GetAll()?.ToList() ?? new List<EventLocalEntity>();
        }
        catch
        {
            return;
        }

        foreach (var ev in allEvents)
        {
            if (ev == null) continue;

            lock (_settingsSyncRoot)
            {
                // Single | does not short-circuit, so all four cleanups run even when an earlier
                // one already changed something.
                if (!(ClearDanglingFileSettingReference(ev.Settings, cloudId) |
                      ClearDanglingFileSettingReference(ev.StagingSettings?.Settings, cloudId) |
                      ClearDanglingPlaylistReference(ev.Settings, cloudId) |
                      ClearDanglingPlaylistReference(ev.StagingSettings?.Settings, cloudId)))
                    continue;

                // Only events that changed are saved; unchanged ones reach the continue above and
                // skip the pull check too.
                Repository.Update(ev, skipChangeTracking: false);

            }

            // A pull in progress may have been waiting only for the deleted file, so its readiness
            // is checked again.
            if (ev.CurrentSyncStatus == SyncStatus.PullSyncing)
            {
                CheckMediasPulled(ev.LocalId);
            }
        }
    }

    /// <summary>
    /// Silinen cloudId'ye bağlı medya referanslarını ayarlardan temizler.
    /// </summary>
    private bool ClearDanglingFileSettingReference(List<SettingEntry>? settings, string cloudId)
    {
        if (settings == null)
        {
            return false;
        }

        var changed = false;

        foreach (var entry in settings.Where(IsSingleFileSetting))
        {
            try
            {
                var settingEntry = JsonConvert.DeserializeObject<FileSettingEntry>(entry.Value);
                if (settingEntry == null || settingEntry.CloudId != cloudId)
                {
                    continue;
                }

                // Single and list file entries stay in place with an empty cloud id and LocalId
                // -1, whereas playlist tracks are removed entirely.
                settingEntry.CloudId = "";
                settingEntry.LocalId = -1;
                entry.Value = JsonConvert.SerializeObject(settingEntry);
                changed = true;
            }
            catch (Exception)
            {
            }
        }

        foreach (var listSetting in settings.Where(IsFileSettingList))
        {
            var list = ReadFileSettingList(listSetting);
            if (list.Count == 0) continue;
            var fileChanged = false;
            foreach (var fileSetting in list.Where(x => x.CloudId == cloudId))
            {
                fileSetting.CloudId = "";
                fileSetting.LocalId = -1;
                fileChanged = true;
            }
            if (fileChanged)
            {
                listSetting.Value = JsonConvert.SerializeObject(list);
                changed = true;
            }
        }

        return changed;
    }

    private bool ClearDanglingPlaylistReference(List<SettingEntry>? settings, string cloudId)
    {
        if (settings == null)
        {
            return false;
        }

        var playlistSetting = settings.FirstOrDefault(x => x.Key == "SessionPlaylist");
        if (playlistSetting == null || string.IsNullOrWhiteSpace(playlistSetting.Value))
        {
            return false;
        }

        try
        {
            var playlist = JsonConvert.DeserializeObject<SessionPlaylistSettings>(playlistSetting.Value);
            if (playlist?.Tracks == null || playlist.Tracks.Count == 0)
            {
                return false;
            }

            if (playlist.Tracks.RemoveAll(t => t != null && t.CloudId == cloudId) == 0)
            {
                return false;
            }

            playlistSetting.Value = JsonConvert.SerializeObject(playlist);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    #endregion

    #region Media push

    /// <summary>
    /// Scans a copy of the event's live settings, taken under the settings lock, for media that
    /// exist only locally and attaches push handlers so SetMediaCloudId can fill in their cloud
    /// ids.
    /// </summary>
    private async Task ProcessCheckEventFileSettingsSyncsAsync(UpdateRequest request, CancellationToken token)
    {
        var entity = Repository.GetById(request.ForceChangeId);
        if (entity == null)
        {
            return;
        }

        var settings = WithCurrentEventSettings(() => entity?.Settings?.ToList() ?? new List<SettingEntry>());

        foreach (var setting in settings.Where(IsSingleFileSetting))
        {
            try
            {
                var settingEntry = JsonConvert.DeserializeObject<FileSettingEntry>(setting.Value);
                NormalizeAudioSettingType(settingEntry);
                AttachPushHandler(settingEntry);
            }
            catch (Exception)
            {
            }
        }

        foreach (var listSetting in settings.Where(IsFileSettingList))
        {
            var list = ReadFileSettingList(listSetting);
            if (list.Count == 0) continue;
            foreach (var fileEntry in list)
            {
                AttachPushHandler(fileEntry);
            }
        }

        void AttachPushHandler(FileSettingEntry? entry)
        {
            // Only entries with a positive LocalId and no cloud id wait for a push; all others are
            // left alone.
            if (entry == null || entry.LocalId <= 0 || !string.IsNullOrEmpty(entry.CloudId))
            {
                return;
            }

            switch (entry.Type)
            {
                case FileType.Image:
                    var image = _imageService.Repository.GetById(entry.LocalId);
                    if (image == null)
                    {
                        entry.LocalId = -1;
                        return;
                    }
                    AttachImagePushSyncHandler(image, entity.LocalId);
                    return;
                case FileType.Video:
                    var video = _videoService.Repository.GetById(entry.LocalId);
                    if (video == null)
                    {
                        entry.LocalId = -1;
                        return;
                    }
                    AttachVideoPushSyncHandler(video, entity.LocalId);
                    return;
                case FileType.Audio:
                    var audio = _audioService.Repository.GetById(entry.LocalId);
                    if (audio == null)
                    {
                        entry.LocalId = -1;
                        return;
                    }
                    AttachAudioPushSyncHandler(audio, entity.LocalId);
                    return;
            }
        }
    }

    /// <summary>
    /// Used by SetCurrentEvent; the scan itself runs through the coalescer.
    /// </summary>
    public void CheckEventFileSettingsSyncs(EventLocalEntity entity)
    {
        _checkEventFileSettingsSyncsCoalescer.Post(new UpdateRequest(entity.LocalId));
    }

    private bool IsPushAttached(int whiteLabelLocalId, FileType type, int mediaLocalId)
    {
        return mediaPushJunctionRecords.Exists(x =>
            x.EntityLocalId == whiteLabelLocalId &&
            x.MediaLocalId == mediaLocalId &&
            x.Type == type);
    }

    private void AttachImagePushSyncHandler(ImageLocalEntity image, int entityLocalId)
    {
        var entity = _eventLocalRepository.GetById(entityLocalId);
        if (entity == null)
            return;

        // A media whose cloud object already exists has its cloud id written straight away, with
        // no handler.
        if (image.IsCloudObjectExist)
        {
            SetMediaCloudId(entityLocalId, image);
            return;
        }

        if (IsPushAttached(entityLocalId, FileType.Image, image.LocalId))
            return;

        // The handler removes itself and writes the cloud id once a SyncCompleted call arrives
        // with a sender that has a local path.
        EventHandler? h = null;
        h = (sender, e) =>
        {
            if (sender is ImageLocalEntity imageToAttach &&
                !string.IsNullOrEmpty(imageToAttach.LocalPath))
            {
                image.SyncCompleted -= h;
                SetMediaCloudId(entityLocalId, imageToAttach);
            }
        };

        // Push attachment bağlantısı kaydedilsin.
        mediaPushJunctionRecords.Add(new FileBindRecord(entityLocalId, FileType.Image, image.LocalId));

        image.SyncCompleted += h;
    }

    private void AttachVideoPushSyncHandler(VideoLocalEntity video, int entityLocalId)
    {
        var entity = _eventLocalRepository.GetById(entityLocalId);
        if (entity == null)
            return;

        if (video.IsCloudObjectExist)
        {
            SetMediaCloudId(entityLocalId, video);
            return;
        }

        if (IsPushAttached(entityLocalId, FileType.Video, video.LocalId))
            return;

        EventHandler? h = null;
        h = (sender, e) =>
        {
            if (sender is VideoLocalEntity videoToAttach &&
                !string.IsNullOrEmpty(videoToAttach.LocalPath))
            {
                video.SyncCompleted -= h;
                SetMediaCloudId(entityLocalId, videoToAttach);
            }
        };

        // Push attachment bağlantısı kaydedilsin.
        mediaPushJunctionRecords.Add(new FileBindRecord(entityLocalId, FileType.Video, video.LocalId));

        video.SyncCompleted += h;
    }

    private void AttachAudioPushSyncHandler(AudioLocalEntity audio, int entityLocalId)
    {
        var entity = _eventLocalRepository.GetById(entityLocalId);
        if (entity == null)
            return;

        if (audio.IsCloudObjectExist)
        {
            SetMediaCloudId(entityLocalId, audio);
            return;
        }

        if (IsPushAttached(entityLocalId, FileType.Audio, audio.LocalId))
            return;

        EventHandler? h = null;
        h = (sender, e) =>
        {
            if (sender is AudioLocalEntity audioToAttach &&
                !string.IsNullOrEmpty(audioToAttach.LocalPath))
            {
                audio.SyncCompleted -= h;
                SetMediaCloudId(entityLocalId, audioToAttach);
            }
        };

        mediaPushJunctionRecords.Add(new FileBindRecord(entityLocalId, FileType.Audio, audio.LocalId));

        audio.SyncCompleted += h;
    }

    /// <summary>
    /// Settings entries içerisindeki, bu medyaya referans olan entry'lerde (LocalId eşleşmesi ve tip eşleşmesi)
    /// eksik/farklı CloudId varsa medyanın güncel CloudId'si yazılır ve event kaydedilir.
    /// </summary>
    private void SetMediaCloudId(int entityLocalId, FileLocalEntity file)
    {
        // True when the entry points at this media by LocalId and type and its cloud id is empty
        // or differs from the media's, for example LocalId 7 with an empty CloudId when image 7
        // has one.
        static bool NeedsCloudId(FileSettingEntry entry, FileLocalEntity m) =>
            entry != null &&
            entry.LocalId == m.LocalId &&
            entry.Type == m.FileType &&
            (string.IsNullOrEmpty(entry.CloudId) || !entry.CloudId.Equals(m.CloudId));

        var entity = _eventLocalRepository.GetById(entityLocalId);
        if (entity == null)
            return;

        lock (_settingsSyncRoot)
        {
            // The loop runs over a copy of the list, but changes are written to the live entries
            // looked up by key.
            var settings = entity.Settings?.ToList() ?? new List<SettingEntry>();
            var anyChange = false;

            // Tekil medya ayarları (Logo gibi).
            foreach (var fileSetting in settings.Where(IsSingleFileSetting))
            {
                try
                {
                    var settingEntry = JsonConvert.DeserializeObject<FileSettingEntry>(fileSetting.Value);
                    NormalizeAudioSettingType(settingEntry);
                    if (!NeedsCloudId(settingEntry, file)) continue;
                    settingEntry.CloudId = file.CloudId;
                    var live = entity.Settings.Find(x => x.Key == fileSetting.Key);
                    if (live != null)
                    {
                        live.Value = JsonConvert.SerializeObject(settingEntry);
                        anyChange = true;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Çoklu medya listesi ayarları; her entry bağımsız NeedsCloudId.
            foreach (var listSetting in settings.Where(IsFileSettingList))
            {
                var list = ReadFileSettingList(listSetting);
                if (list.Count == 0) continue;
                var matched = false;
                foreach (var fileEntry in list)
                {
                    if (NeedsCloudId(fileEntry, file))
                    {
                        fileEntry.CloudId = file.CloudId;
                        matched = true;
                    }
                }
                if (matched)
                {
                    WriteFileSettingList(entity, listSetting, list);
                    anyChange = true;
                }
            }

            // The event is saved only when at least one entry received a cloud id.
            if (anyChange)
            {
                Repository.Update(entity);
            }
        }
    }

    #endregion


    /// <summary>
    /// Takılı kalan bir import'u sıfırlar; sonraki sync döngüsünde import yeniden denenir.
    /// </summary>
    public void RetryStuckImport(string cloudId)
    {
        // Only a non-deleted event still marked NotReadyToUse with this cloud id is reset; an
        // unknown cloud id changes nothing.
        var localEntity = Repository.GetAll()
            .FirstOrDefault(x => x.CloudId == cloudId && x.NotReadyToUse && !x.Deleted);

        if (localEntity != null)
        {
            // Same values a new placeholder gets in ImportEventByCloudIdAsync, so the import
            // starts again as if new.
            localEntity.CurrentSyncStatus = SyncStatus.RemoteOnly;
            localEntity.UpdatedTime = DateTime.MinValue;
            localEntity.ActiveServerVersion = -1;
            Repository.Update(localEntity, skipChangeTracking: false);
        }
    }

    public async Task ImportEventByCloudIdAsync(string eventCloudID)
    {
        // Only cloud ids listed in ImportEvents can be imported, and a non-deleted local entity
        // with the same cloud id stops a second insert.
        var eventToImport = ImportEvents.Where(x => x.CloudId == eventCloudID).FirstOrDefault();
        if (eventToImport == null)
            return;

        // An event already imported or still importing has a local entity; none is inserted again.
        if (Repository.GetAll().Any(x => x.CloudId == eventCloudID && !x.Deleted))
            return;

        // Placeholder entity: NotReadyToUse keeps it out of selection lists, and
        // ActiveServerVersion -1 with UpdatedTime MinValue puts it behind any server version.
        var newEntity = new EventLocalEntity
        {
            CloudId = eventCloudID,
            NotReadyToUse = true,
            CurrentSyncStatus = SyncStatus.RemoteOnly,
            UpdatedTime = DateTime.MinValue,
            ActiveServerVersion = -1,
            EventName = eventToImport.Title,
        };

        Repository.Insert(newEntity);

        eventToImport.IsImporting = true;
        eventToImport.SetVisualPropertiesChanged();
        await _uiDispatcher.InvokeAsync(() =>
        {
            // A separate view model is added to ImportSyncingEvents; the existing ImportEvents
            // item is only flagged as importing.
            ImportSyncingEvents.Add(new EventImportLocalViewModel
            {
                Title = eventToImport.Title,
                CloudId = eventCloudID,
                LicenseId = eventToImport.LicenseId,
                Date = eventToImport.Date,
                IsImporting = true
            });
        });
    }

    /// <summary>
    /// Asks the server for the event with ForceSendSettings and decides whether the local copy
    /// should push its own changes or stage the server's settings for a pull.
    /// </summary>
    internal async Task GetEventAsync(EventLocalEntity eventLocalEntity)
    {
        var request = new GetEventRequest
        {
            CloudId = eventLocalEntity.CloudId,
            ExpectedServerVersion = eventLocalEntity.ActiveServerVersion,
            ForceSendSettings = true
        };

        var response =
            await _apiClientService.SendPostRequest<GetEventRequest, SaveEventResponse>("/userdata/getevent", request);

        // Read again after the await so the decision uses the entity as it is now; if it was
        // removed meanwhile, nothing happens.
        var entity = Repository.GetById(eventLocalEntity.LocalId);
        if (entity == null)
        {
            return;
        }

        if (!response.Success)
        {
            return;
        }

        // Runs when the server version differs from the local one or the local version is 0; a
        // matching non-zero version changes nothing.
        if (response.ServerVersion != entity.ActiveServerVersion || entity.ActiveServerVersion == 0)
        {
            // Local kayıt sunucudakinden yeniyse local değişiklik gönderilmek üzere işaretlenir.
            if (!entity.NotReadyToUse && entity.UpdatedTime.ToUniversalTime() > response.ServerUpdatedAtUtc.ToUniversalTime())
            {
                entity.ActiveServerVersion = response.ServerVersion;
                entity.CurrentSyncStatus = SyncStatus.LocalChanged;
                Repository.Update(entity);
                return;
            }

            // Otherwise the server's event is staged and the status set to PullSyncing, which is
            // the state CheckMediasPulled requires before it swaps.
            entity.UpdateStagingParameters(response.Event, response.ServerVersion, response.ServerUpdatedAtUtc.ToUniversalTime());
            entity.CurrentSyncStatus = SyncStatus.PullSyncing;
            Repository.Update(entity);
        }
    }

    public async Task ImportAllEventsAsync()
    {
        // Iterates over a copy because importing changes the import view models, and it runs the
        // imports one after another.
        var copy = ImportEvents.ToList();
        foreach (var evt in copy)
        {
            await ImportEventByCloudIdAsync(evt.CloudId);
        }
    }

}
