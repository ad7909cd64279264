/*
 * Keeps one active capture device for a MAUI client. It enumerates cameras from each provider the
 * factory supplies, swaps the active device under one semaphore, stores per-camera preferences,
 * and reacts to event changes, permission grants and connect or disconnect notices. When a wanted
 * camera is missing or drops, a background reconnect watcher polls enumeration with growing waits
 * and reopens the camera through AutoOpenAsync. AutoOpenAsync keeps a crash counter in
 * Preferences, so a camera whose auto-open keeps killing the process is skipped. For devices with
 * advanced settings, each settings change saves a snapshot and starts two background gates, and
 * capture awaits end on disconnect or a hard deadline.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.CaptureLibrary.Core.Models.Dto;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Helpers;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CaptureLibrary.Repositories;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Exceptions;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Services.Dslr;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services
{
    public abstract partial class CaptureServiceBase : ICaptureService
    {
        /// <summary>
        /// The open device, or null. OpenAsync and AddCameraToEventAsync replace it while holding
        /// _cameraLock. Disconnect handling, removal from the event, the live-view fallback and an
        /// event reset set it to null directly, so most readers copy it to a local or null-check it
        /// before use.
        /// </summary>
        protected ICaptureDevice? _active;
        protected readonly ICameraProviderFactory _factory;

        /// <summary>
        /// Binary semaphore around OpenAsync and the teardown in AddCameraToEventAsync, so two
        /// opens cannot stop and dispose the same old device at once. SemaphoreSlim is not
        /// reentrant: code already holding it must not call OpenAsync, or it waits on itself.
        /// </summary>
        protected readonly SemaphoreSlim _cameraLock = new(1, 1);

        protected readonly CaptureDeviceRepository _captureDeviceRepository;
        private readonly IAuthReadOnly _auth;
        private readonly IFunnelEventReporter _funnelEvents;
        protected readonly CaptureResultRepository _captureResultRepository;
        protected readonly FileTypeMauiMapper _fileTypeMapper;
        protected readonly ISettingsService _settingsService;
        protected readonly EventManagementService _eventManagement;
        protected readonly ImageProcessorLocalService _imageService;
        protected readonly ICameraPermissionService _cameraPermissionService;
        /// <summary>
        /// Cancellation source for the current recording. CreateRecordCts replaces it and
        /// CancelCaptureAsync cancels it. It starts null, which CancelCaptureAsync handles with its
        /// null-conditional call.
        /// </summary>
        private CancellationTokenSource _ctsRecord = default!;

        /// <summary>
        /// Reconnect watcher cts. Set by StartReconnectWatcher, cancelled and
        /// reset to null by StopReconnectWatcher.
        /// While non-null, OpenAsync for a different camera stops the watcher
        /// first so the new open is not blocked.
        /// </summary>
        private CancellationTokenSource? _eventReconnectCts;
        /// <summary>
        /// Identity of the camera the reconnect watcher is currently hunting.
        /// Cleared together with <see cref="_eventReconnectCts"/>.
        /// </summary>
        private string? _reconnectTargetUniqueId;
        /// <summary>
        /// Last spawned dead-camera cleanup task; OpenInternalAsync waits for it
        /// (bounded) before opening a new camera.
        /// </summary>
        private Task? _deadCameraCleanupTask;

        /// <summary>
        /// Upper bound of the reconnect watcher's wait between iterations.
        /// </summary>
        private const int ReconnectWatcherIntervalMs = 10_000;
        /// <summary>
        /// First wait of the reconnect watcher; subsequent iterations double
        /// this value up to <see cref="ReconnectWatcherIntervalMs"/>.
        /// </summary>
        private const int ReconnectWatcherInitialBackoffMs = 500;

        /// <summary>
        /// RAW/Bulb escape gate state. Each HandledFor field holds the unique id of the camera
        /// whose escape slot is claimed, and null means the slot is open. The attempt counters and
        /// the not-before time, in UTC ticks, are read and written with Interlocked because the
        /// gate runs on thread-pool tasks.
        /// </summary>
        private string? _rawEscapeHandledFor;
        private string? _bulbEscapeHandledFor;
        private string? _bulbUnfixableLoggedFor;
        /// <summary>
        /// A 0/1 flag taken with CompareExchange, so one TryEscapeRawImageQualityAsync runs at a
        /// time. A concurrent call returns at once and does not wait its turn.
        /// </summary>
        private int _escapeEvaluating;
        private int _rawEscapeAttempts;
        private int _bulbEscapeAttempts;
        /// <summary>
        /// Shared by the RAW and Bulb slots. A settle delay after open or recheck, or a cooldown
        /// after any failure, holds back both escapes.
        /// </summary>
        private long _rawEscapeNotBeforeTicks;
        /// <summary>
        /// Three failed attempts close a slot. The settle delay is 5 s after open or recheck, the
        /// retry cooldown is 30 s after a failure, and ApplyChangesAsync gets up to 30 s.
        /// </summary>
        private const int RawEscapeMaxAttempts = 3;
        private const int RawEscapeSettleMs = 5000;
        private const int RawEscapeRetryCooldownMs = 30000;
        private const int EscapeApplyTimeoutSec = 30;

        /// <summary>
        /// _profileGateHandledFor marks the camera whose settings were already compared with its
        /// last-used profile in this selection. _profileFrozenFor marks a camera with an open
        /// mismatch, and while set it stops PersistDslrSettingsSnapshot from overwriting
        /// LastUsedSettingsJson.
        /// </summary>
        private string? _profileGateHandledFor;
        private string? _profileFrozenFor;
        private int _profileGateEvaluating;
        private long _profileGateNotBeforeTicks;
        private const int ProfileGateSettleMs = 5000;
        /// <summary>
        /// Backing field for PendingSettingsMismatch. Every write in this class goes through the
        /// property, which keeps the operator-attention flag in step.
        /// </summary>
        private CameraSettingsMismatch? _pendingSettingsMismatch;
        private const string CameraSettingsMismatchAttentionKey = "camera_settings_mismatch";

        /// <summary>
        /// Holds the photo passed to UseCameraTriggeredPhotoForNextCapture; each call overwrites
        /// the one before.
        /// </summary>
        private CameraTriggeredPhoto? _cameraTriggeredPhotoForNextCapture;
        /// <summary>
        /// The device info of the last camera that opened. It outlives _active, so
        /// DisconnectMessageKey can still choose a message after the device is dropped.
        /// </summary>
        private CaptureDeviceInfo? _lastKnownCameraInfo;
        /// <summary>
        /// True when the last RaiseCameraError carried exactly CAMERA_PERMISSION_DENIED, and
        /// cleared when a camera other than DesktopEditing opens. It switches disconnect messages
        /// to the permission text and starts the DesktopEditing fallback in the event flow.
        /// </summary>
        private bool _lastOpenFailedOnPermission;

        /// <summary>
        /// Preferences key of the auto-open crash guard, stored as "uniqueId|count". Count is the
        /// number of back-to-back auto-opens of that camera that never reached
        /// ClearAutoOpenPending. Once it reaches AutoOpenCrashThreshold (2), the event flow stops
        /// auto-opening that camera.
        /// </summary>
        private const string AutoOpenPendingPrefKey = "CaptureService.AutoOpenPending";
        private const int AutoOpenCrashThreshold = 2;
        /// <summary>
        /// Process-wide 0/1 flag. Every instance's constructor calls
        /// EnsureAutoOpenLockClearedOnExit, but the ProcessExit handler is added only once.
        /// </summary>
        private static int _autoOpenExitHookInstalled;

        /// <summary>
        /// OpenAsync waits at most this long for CameraReady after Start. _eventOpenRuns counts
        /// running event-change flows, so a permission grant does not start another one while one
        /// is running.
        /// </summary>
        private const int CameraReadyTimeoutMs = 2000;
        private int _eventOpenRuns;
        /// <summary>
        /// The capture guard's overall limit, and how long a capture may still finish once a
        /// disconnect has been seen.
        /// </summary>
        private const int CaptureHardDeadlineSeconds = 70;
        private const int CaptureGraceAfterDisconnectMs = 2000;

        /// <summary>
        /// Last enumeration result. EnumerateAllAsync reuses it for one second after
        /// _dtCameraListCached, and InvalidateCameraListCache forces a fresh enumeration. The list
        /// is replaced, never changed in place, so a reader holding the old reference keeps a
        /// consistent snapshot.
        /// </summary>
        private List<CaptureDeviceInfo> _cacheCameraList = new();
        private readonly object _registerSeenDevicesLock = new();
        private DateTime _dtCameraListCached = DateTime.MinValue;
        /// <summary>
        /// Camera types whose provider the factory could not supply. SupportedCameraTypes fills it
        /// under a lock because that getter can run on several threads.
        /// </summary>
        private readonly HashSet<CameraType> _reportedMissingProviders = new();

        /// <summary>
        /// Gallery items for captured results. The login handler and Entity_ProcessCompleted change
        /// it only through MainThread.BeginInvokeOnMainThread, since it feeds bound UI.
        /// </summary>
        public ObservableCollection<IGalleryItemBase> AllResults { get; } = new();

        /// <summary>
        /// Cameras added to the current event. PersistSelectedCameraListAsync saves it under
        /// CameraSelectedList, and each event change clears it.
        /// </summary>
        public ObservableCollection<CaptureDeviceInfo> SelectedCameraList { get; } = new();

        protected CaptureServiceBase(
            ICameraProviderFactory factory,
            CaptureDeviceRepository captureDeviceRepository,
            CaptureResultRepository captureResultRepository,
            FileTypeMauiMapper fileTypeMapper,
            ISettingsService settingsService,
            EventManagementService eventManagement,
            ICameraPermissionService cameraPermissionService,
            IAuthReadOnly auth,
            IFunnelEventReporter funnelEvents)
        {
            // Clears the crash guard on normal process exit, so quitting during an auto-open does
            // not count as a crash.
            EnsureAutoOpenLockClearedOnExit();
            _factory = factory;
            _captureDeviceRepository = captureDeviceRepository;
            _auth = auth;
            _funnelEvents = funnelEvents;
            _captureResultRepository = captureResultRepository;
            _fileTypeMapper = fileTypeMapper;
            _settingsService = settingsService;
            _eventManagement = eventManagement;
            _cameraPermissionService = cameraPermissionService;

            // These subscriptions drive the automatic flow: an event change or a permission grant
            // opens the event's camera, and a login change reloads the results gallery.
            _eventManagement.CurrentEventChanged += OnCurrentEventChanged;
            _cameraPermissionService.PermissionGranted += OnCameraPermissionGranted;
            auth.LoginStatusChanged += Auth_LoginStatusChanged;
            if (_settingsService != null)
                _settingsService.AnyValueChanged += OnSettingValueChangedForPhotographer;

            // The provider subscriptions run on a background task, so the constructor never waits
            // on the factory. An exception stops the loop at that type, and the types after it get
            // no connect or disconnect subscription.
            Task.Run(() =>
            {
                try
                {
                    // Only types that SupportedCameraTypes reports (wanted by the subclass and
                    // supplied by the factory) are subscribed.
                    foreach (var type in CameraType.GetAll())
                    {
                        if (!SupportedCameraTypes.Contains(type.Id))
                            continue;
                        var provider = _factory.Get(type);
                        provider.DeviceConnectionStatusChanged += OnDeviceConnectionStatusChanged;
                    }
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Types a platform subclass wants. SupportedCameraTypes narrows this list to the types the
        /// factory can supply.
        /// </summary>
        protected abstract IReadOnlyList<CameraType> SupportedCameraTypeList { get; }

        /// <summary>
        /// Returns the cached list object itself. It can be up to a second old, and it is empty
        /// before the first enumeration.
        /// </summary>
        public List<CaptureDeviceInfo> AllCameraList => _cacheCameraList;

        /// <summary>
        /// Setting a non-null mismatch raises an operator-attention flag that points the host at
        /// the camera tab of the event settings; setting null clears that flag.
        /// </summary>
        public CameraSettingsMismatch? PendingSettingsMismatch
        {
            get => _pendingSettingsMismatch;
            private set
            {
                _pendingSettingsMismatch = value;
                if (value != null)
                {
                    OperatorAttention.Raise(CameraSettingsMismatchAttentionKey, "eventsettings?tab=camera");
                    return;
                }
                OperatorAttention.Clear(CameraSettingsMismatchAttentionKey);
            }
        }

        public event EventHandler<CameraSettingsMismatch>? CameraSettingsMismatchDetected;

        public bool IsReconnecting
        {
            get
            {
                // Reads the field into a local once, so a StopReconnectWatcher running at the same
                // time cannot null it between the two checks.
                var cts = _eventReconnectCts;
                return cts != null && !cts.IsCancellationRequested;
            }
        }

        public bool IsCapturing { get; private set; }

        public string? ReconnectingTargetUniqueId => _reconnectTargetUniqueId;

        public event EventHandler? ReconnectStateChanged;

        private void RaiseReconnectStateChanged()
        {
            ReconnectStateChanged?.Invoke(this, EventArgs.Empty);
        }

        public EventHandler<DeviceEventArgs>? DeviceConnectionStatusChanged { get; set; }

        public EventHandler<Exception>? CameraError { get; set; }

        public EventHandler<CaptureResultEntity>? CaptureResultSynced { get; set; }

        /// <summary>
        /// Stays set after CameraError fires, until ConsumePendingCameraError clears it, so a host
        /// can read the last error later.
        /// </summary>
        public string? PendingCameraErrorMessage { get; private set; }

        public void ConsumePendingCameraError()
        {
            PendingCameraErrorMessage = null;
        }

        /// <summary>
        /// Camera errors are reported through here, and the exception message works as an error
        /// code such as CAMERA_IN_USE. Only an ordinal match on CAMERA_PERMISSION_DENIED sets the
        /// permission flag; any other message clears it.
        /// </summary>
        private void RaiseCameraError(Exception ex)
        {
            PendingCameraErrorMessage = ex.Message;
            _lastOpenFailedOnPermission = string.Equals(ex.Message, "CAMERA_PERMISSION_DENIED", StringComparison.Ordinal);
            CameraError?.Invoke(this, ex);
        }

        /// <summary>
        /// Builds a new list on every read by asking the factory for each wanted type. A type
        /// without a provider is left out and recorded in _reportedMissingProviders.
        /// EnumerateAllAsync and the constructor call it once per loop step.
        /// </summary>
        public IReadOnlyList<CameraTypeId> SupportedCameraTypes
        {
            get
            {
                var result = new List<CameraTypeId>();
                ICameraProvider? provider = null;
                foreach (var type in SupportedCameraTypeList)
                {
                    if (_factory.TryGet(type, out provider))
                    {
                        result.Add(type.Id);
                    }
                    else
                    {
                        lock (_reportedMissingProviders)
                        {
                            _reportedMissingProviders.Add(type);
                        }
                    }
                }
                return result;
            }
        }

        public ICaptureDevice? SelectedCamera => _active;

        /// <summary>
        /// A null settings service and an unset value both count as off.
        /// </summary>
        public bool IsPhotographerModeEnabled =>
            _settingsService?.GetValue<bool?>("PhotographerModeEnabled") ?? false;

        /// <summary>
        /// On only when photographer mode is enabled and the open device supports camera-triggered
        /// photos. With no open device it is false.
        /// </summary>
        public bool IsCameraTriggeredCaptureActive =>
            IsPhotographerModeEnabled && (_active?.SupportsCameraTriggeredCapture ?? false);

        public bool IsCameraTriggeredVideoActive =>
            IsPhotographerModeEnabled && (_active?.SupportsCameraTriggeredVideo ?? false);

        public bool SupportsCameraTriggeredCapture => _active?.SupportsCameraTriggeredCapture ?? false;

        public bool SupportsCameraTriggeredVideo => _active?.SupportsCameraTriggeredVideo ?? false;

        /// <summary>
        /// Only the PhotographerModeEnabled key re-syncs exposure; other setting changes are
        /// ignored.
        /// </summary>
        private void OnSettingValueChangedForPhotographer(object? sender, SettingValueChangedEventArgs e)
        {
            if (e.Key == "PhotographerModeEnabled")
                _ = SyncPhotographerExposureAsync("ayar değişti");
        }

        /// <summary>
        /// Tells the active device whether the photographer controls exposure (true while
        /// camera-triggered capture is active) or the app does, and reports support telemetry. It
        /// runs fire-and-forget after a setting change, an open and an event change. A failing
        /// device call is only traced.
        /// </summary>
        private async Task SyncPhotographerExposureAsync(string reason)
        {
            // The local copy keeps using the same device even if _active is swapped during the
            // await.
            var device = _active;
            if (device == null)
                return;

            var photographerControls = IsCameraTriggeredCaptureActive;
            Trace.WriteLine($"[CAMTRIG] pozlama yönetimi: {(photographerControls ? "fotoğrafçı" : "uygulama")} ({reason})");
            CameraTriggeredTelemetry.Support(
                device.Id?.Name ?? "",
                device.Id?.ModelId ?? "",
                device.SupportsCameraTriggeredCapture,
                device.SupportsCameraTriggeredVideo,
                IsPhotographerModeEnabled);
            try
            {
                await device.SetExposureControlledByPhotographerAsync(photographerControls, default).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[CAMTRIG] pozlama yönetimi bildirilemedi: " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        public void DiscardPendingCameraTriggeredPhoto(string reason)
        {
            _active?.DiscardPendingCameraTriggeredPhoto(reason);
        }

        public event EventHandler<CameraTriggeredPhoto>? CameraTriggeredPhotoReceived;

        /// <summary>
        /// Re-raises the device event from the service, so subscribers need not follow device
        /// swaps. Subscriber exceptions are caught, so they never reach the device code that raised
        /// the event.
        /// </summary>
        private void OnDeviceCameraTriggeredPhoto(object? sender, CameraTriggeredPhoto photo)
        {
            try
            {
                CameraTriggeredPhotoReceived?.Invoke(this, photo);
            }
            catch (Exception)
            {
            }
        }

        public void UseCameraTriggeredPhotoForNextCapture(CameraTriggeredPhoto photo)
        {
            _cameraTriggeredPhotoForNextCapture = photo;
        }

        /// <summary>
        /// Splits the stored value at the last '|', so an id that contains '|' itself survives.
        /// Example: "cam|7|2" gives ("cam|7", 2). A value without a numeric suffix, or with its
        /// only '|' at position 0, counts as a whole id with count 1. A missing value or a failed
        /// read gives (null, 0).
        /// </summary>
        private static (string? UniqueId, int Count) ReadAutoOpenPending()
        {
            try
            {
                var stored = Preferences.Default.Get<string>(AutoOpenPendingPrefKey, null, null);
                if (string.IsNullOrEmpty(stored))
                    return (null, 0);

                var separator = stored.LastIndexOf('|');
                if (separator > 0 && int.TryParse(stored.Substring(separator + 1), out var count))
                    return (stored.Substring(0, separator), count);

                return (stored, 1);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[CaptureService] auto-open lock read failed: " + ex.GetType().Name + ": " + ex.Message);
                return (null, 0);
            }
        }

        /// <summary>
        /// Returns an id only after its count has reached the threshold. Example: "cam|1" gives
        /// null and traces that it is still auto-opened; "cam|2" gives "cam".
        /// </summary>
        private static string? ReadCrashedAutoOpenId()
        {
            var (uniqueId, count) = ReadAutoOpenPending();
            if (uniqueId != null && count < AutoOpenCrashThreshold)
            {
                Trace.WriteLine($"[CaptureService] auto-open lock: '{uniqueId}' did not return {count}x (threshold {AutoOpenCrashThreshold}) — still auto-opening");
            }
            if (uniqueId == null || count < AutoOpenCrashThreshold)
                return null;
            return uniqueId;
        }

        /// <summary>
        /// The same id pending again increases the count, so pending "cam|1" plus a new auto-open
        /// of cam writes "cam|2". A different id starts over at "other|1".
        /// </summary>
        private static void BeginAutoOpenPending(string uniqueId)
        {
            var (pendingId, pendingCount) = ReadAutoOpenPending();
            var count = string.Equals(pendingId, uniqueId, StringComparison.Ordinal) ? pendingCount + 1 : 1;
            TryWritePreference(() => Preferences.Default.Set<string>(AutoOpenPendingPrefKey, $"{uniqueId}|{count}", null), "write");
        }

        private static void ClearAutoOpenPending()
        {
            TryWritePreference(() => Preferences.Default.Remove(AutoOpenPendingPrefKey, null), "clear");
        }

        /// <summary>
        /// Only IOException is retried, with three attempts in total and a 40 ms sleep between them
        /// that blocks the calling thread. The third IOException, or any other exception, is traced
        /// and dropped, so a preference write can fail silently.
        /// </summary>
        private static void TryWritePreference(Action write, string what)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    write();
                    return;
                }
                catch (IOException ex) when (attempt < 3)
                {
                    Trace.WriteLine($"[CaptureService] auto-open lock {what} retry {attempt}/2: {ex.Message}");
                    Thread.Sleep(40);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"[CaptureService] auto-open lock {what} failed: {ex.GetType().Name}: {ex.Message}");
                    return;
                }
            }
        }

        private static void EnsureAutoOpenLockClearedOnExit()
        {
            // Interlocked.Exchange returns the old value, so only the first caller sees 0 and adds
            // the handler.
            if (Interlocked.Exchange(ref _autoOpenExitHookInstalled, 1) != 0)
                return;
            AppDomain.CurrentDomain.ProcessExit += (_, _) => ClearAutoOpenPending();
        }

        /// <summary>
        /// Marks the camera pending before OpenAsync and clears the mark in finally. Only a process
        /// that dies inside OpenAsync leaves the count raised. Because clearing removes the key,
        /// the count reaches 2 only after two back-to-back auto-opens that both died.
        /// </summary>
        private async Task AutoOpenAsync(CaptureDeviceInfo camera, string reason, bool autoStartPreview, CancellationToken ct = default)
        {
            Trace.WriteLine($"[CaptureService] auto-open ({reason}): {camera.Name} ({camera.UniqueId}) type={camera.DeviceType?.Value ?? "?"}");
            BeginAutoOpenPending(camera.UniqueId);
            try
            {
                await OpenAsync(camera, autoStartPreview, ct);
            }
            finally
            {
                ClearAutoOpenPending();
            }
        }

        /// <summary>
        /// Ordinal prefix test on the unique id; a null id is not virtual.
        /// </summary>
        internal static bool IsVirtualCamera(string? uniqueId)
        {
            return uniqueId != null && uniqueId.StartsWith("dshow://", StringComparison.Ordinal);
        }

        /// <summary>
        /// Case-insensitive name test against two headset names. OpenInternalAsync refuses these
        /// cameras, the first-time default pick skips them, and the reconnect watcher stops when
        /// its target turns out to be one.
        /// </summary>
        internal static bool IsUnsupportedVirtualCamera(string? name)
        {
            return !string.IsNullOrEmpty(name)
                && (name.Contains("Meta Quest", StringComparison.OrdinalIgnoreCase)
                    || name.Contains("Oculus", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Falls back to the last opened camera when none is active, so the message after a
        /// disconnect is chosen for the lost device.
        /// </summary>
        public string DisconnectMessageKey => ResolveDisconnectMessageKeyWithPermission(_active?.Id ?? _lastKnownCameraInfo);

        private string ResolveDisconnectMessageKeyWithPermission(CaptureDeviceInfo? deviceInfo)
        {
            if (!_lastOpenFailedOnPermission)
                return ResolveDisconnectMessageKey(deviceInfo);
            return "CameraPermissionBlockedMessage";
        }

        public bool HasSelectedCamera => _active != null;

        public CaptureResultRepository CaptureResultRepository => _captureResultRepository;

        public EventHandler<CaptureDeviceInfo>? SelectedCameraChanged { get; set; }

        /// <summary>
        /// A DSLR wrapper can exist without its underlying camera object. OpenAsync treats such a
        /// device as not open and fully reopens it, even when its id matches.
        /// </summary>
        private static bool IsDetachedDslr(ICaptureDevice device)
        {
            return device is DslrDevice dslr && !dslr.HasCameraDevice;
        }

        public Task<ICaptureDevice?> OpenAsync(CaptureDeviceInfo id, CancellationToken ct = default)
        {
            return OpenAsync(id, true, ct);
        }

        /// <summary>
        /// Under _cameraLock this either returns the device already open for this id or replaces
        /// the active device. Replacing means stopping and disposing the old one, opening the new
        /// one with OpenInternalAsync, optionally starting preview, and rewiring device events. It
        /// then resets the escape and profile gates, saves CameraSelected and stops the reconnect
        /// watcher. Errors go out through CameraError and give null, and cancellation after the
        /// lock is taken gives null without a report.
        /// </summary>
        public async Task<ICaptureDevice?> OpenAsync(CaptureDeviceInfo id, bool autoStartPreview, CancellationToken ct = default)
        {
            // Done before the lock. The watcher passes its own token into OpenAsync, so cancelling
            // it here also cancels any open it has queued or running.
            if (id != null)
            {
                var reconnectCts = _eventReconnectCts;
                if (reconnectCts != null && !reconnectCts.IsCancellationRequested
                    && !string.IsNullOrEmpty(_reconnectTargetUniqueId)
                    && _reconnectTargetUniqueId != id.UniqueId)
                {
                    StopReconnectWatcher("OpenAsync preempt: user picked " + id.UniqueId + " while watcher was on " + _reconnectTargetUniqueId);
                }
            }

            // If cancelled while waiting, WaitAsync throws before the try. The finally then does
            // not release a lock that was never taken, and the exception reaches the caller.
            await _cameraLock.WaitAsync(ct);
            try
            {
                if (_active != null && _active.Id.UniqueId == id!.UniqueId && IsDetachedDslr(_active))
                {
                    Trace.WriteLine("[CaptureService] OpenAsync: '" + id.Name + "' zaten seçili ama kamera nesnesi YOK (kopma anında açılmış) — yeniden bağlanıyor");
                }
                else if (_active != null && _active.Id.UniqueId == id!.UniqueId)
                {
                    // Same camera already open: a watcher still hunting this id (compared
                    // case-insensitively) has nothing left to do.
                    var reconnectCts = _eventReconnectCts;
                    if (reconnectCts != null && !reconnectCts.IsCancellationRequested
                        && string.Equals(_reconnectTargetUniqueId, id.UniqueId, StringComparison.OrdinalIgnoreCase))
                    {
                        StopReconnectWatcher("OpenAsync early-return: " + id.UniqueId + " already active");
                    }
                    return _active;
                }

                // Teardown runs in this order: stop live view, stop, unsubscribe, dispose.
                // Live-view stop and dispose failures are ignored, so a broken old device cannot
                // block the new open. An exception from Stop goes to the catch below, which
                // reports it and leaves no active camera.
                if (_active != null)
                {
                    try
                    {
                        await _active.StopLiveViewAsync();
                    }
                    catch (Exception)
                    {
                    }
                    _active.Stop();
                    _active.DeviceChoicesChanged -= OnCurrentDeviceChoicesChanged;
                    _active.CameraTriggeredPhotoReceived -= OnDeviceCameraTriggeredPhoto;
                    if (_active is IDslrAdvancedSettings oldAdv)
                        oldAdv.SettingsChanged -= OnDslrSettingsChangedForSnapshot;
                    try
                    {
                        await _active.DisposeAsync();
                    }
                    catch (Exception)
                    {
                    }
                }

                // If OpenInternalAsync returns null, the service ends with no active camera; the
                // old device is already disposed.
                _active = await OpenInternalAsync(id!, ct);
                if (_active != null)
                {
                    _lastKnownCameraInfo = _active.Id;
                    // DesktopEditing counts as no real camera here: opening it neither clears the
                    // permission-failure flag nor arms the camera_ready funnel report.
                    if (_active.Id?.DeviceType?.Value != "DesktopEditing")
                    {
                        _lastOpenFailedOnPermission = false;
                        WatchFirstPreviewFrameForFunnel(_active);
                    }
                }

                if (_active == null)
                    return null;

                // After Start, waits up to CameraReadyTimeoutMs (2000 ms) for CameraReady, then
                // goes on either way. On timeout the handler is removed here, and otherwise it
                // removes itself. RunContinuationsAsynchronously keeps the rest of OpenAsync off
                // the device's event thread. A cancelled ct ends the delay early without throwing,
                // because WhenAny only returns the finished task.
                if (autoStartPreview)
                {
                    var cameraReadyTcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                    EventHandler? handler = null;
                    handler = (_, _) =>
                    {
                        cameraReadyTcs.TrySetResult();
                        _active!.CameraReady -= handler;
                    };
                    _active.CameraReady += handler;
                    _active.Start();
                    var timeout = Task.Delay(CameraReadyTimeoutMs, ct);
                    var completed = await Task.WhenAny(cameraReadyTcs.Task, timeout);
                    if (completed != cameraReadyTcs.Task)
                        _active.CameraReady -= handler;
                }

                // Removing before adding leaves exactly one subscription, even if the handler was
                // already attached to this object.
                _active.DeviceChoicesChanged -= OnCurrentDeviceChoicesChanged;
                _active.DeviceChoicesChanged += OnCurrentDeviceChoicesChanged;
                _active.CameraTriggeredPhotoReceived -= OnDeviceCameraTriggeredPhoto;
                _active.CameraTriggeredPhotoReceived += OnDeviceCameraTriggeredPhoto;
                _ = SyncPhotographerExposureAsync("kamera açıldı");

                // Each new selection re-arms the RAW/Bulb escape for this camera and holds it off
                // for RawEscapeSettleMs (5 s) so the device can settle. The first snapshot is
                // written on a background task, so database work does not slow the open.
                if (_active is IDslrAdvancedSettings adv)
                {
                    adv.SettingsChanged -= OnDslrSettingsChangedForSnapshot;
                    adv.SettingsChanged += OnDslrSettingsChangedForSnapshot;
                    var dev = _active;
                    Interlocked.Exchange(ref _rawEscapeHandledFor, null);
                    Interlocked.Exchange(ref _bulbEscapeHandledFor, null);
                    Interlocked.Exchange(ref _bulbUnfixableLoggedFor, null);
                    Interlocked.Exchange(ref _rawEscapeAttempts, 0);
                    Interlocked.Exchange(ref _bulbEscapeAttempts, 0);
                    Interlocked.Exchange(ref _rawEscapeNotBeforeTicks, DateTime.UtcNow.AddMilliseconds(RawEscapeSettleMs).Ticks);
                    _ = Task.Run(() =>
                    {
                        try
                        {
                            PersistDslrSettingsSnapshot(dev);
                        }
                        catch
                        {
                        }
                    });
                }

                // The profile gate re-arms the same way. Setting PendingSettingsMismatch to null
                // also clears any operator-attention flag left from the previous camera.
                Interlocked.Exchange(ref _profileGateHandledFor, null);
                Interlocked.Exchange(ref _profileFrozenFor, null);
                Interlocked.Exchange(ref _profileGateEvaluating, 0);
                Interlocked.Exchange(ref _profileGateNotBeforeTicks, DateTime.UtcNow.AddMilliseconds(ProfileGateSettleMs).Ticks);
                PendingSettingsMismatch = null;

                // ClearAutoOpenPending here also covers opens that did not come through
                // AutoOpenAsync, and it removes a stale crash mark once the camera opens.
                RaiseSelectedCameraChanged(_active.Id);
                await _settingsService.SaveSettingAsync("CameraSelected", new PickerEntry(_active.Id.UniqueId, _active.Id.Name));
                ClearAutoOpenPending();
                // The watcher exits on its own once its target is active, but this also stops a
                // watcher that was hunting another camera.
                if (_eventReconnectCts != null)
                    StopReconnectWatcher("OpenAsync succeeded for " + _active.Id.UniqueId);
                return _active;
            }
            catch (OperationCanceledException)
            {
                _active = null;
            }
            catch (Exception ex)
            {
                RaiseCameraError(ex);
                _active = null;
            }
            finally
            {
                _cameraLock.Release();
            }
            // Reached only from the catch blocks, where _active has just been set to null.
            return _active;
        }

        private CaptureDeviceEntity NewCaptureDeviceEntity(CaptureDeviceInfo id)
        {
            var (rotation, mirror) = DefaultsForNewCamera(id);
            return new CaptureDeviceEntity
            {
                UniqueId = id.UniqueId,
                CapturedDeviceInfo = id,
                Rotation = rotation,
                PreviewMirror = mirror,
            };
        }

        /// <summary>
        /// Subclasses override this to give a first-seen camera a platform starting rotation and
        /// mirror; the base gives neither.
        /// </summary>
        protected virtual (CameraRotation Rotation, PreviewMirrorMode Mirror) DefaultsForNewCamera(CaptureDeviceInfo id)
        {
            return (CameraRotation.None, PreviewMirrorMode.None);
        }

        /// <summary>
        /// Gets the device from its provider, then applies the stored per-camera preferences or
        /// inserts a record for a first-seen camera. A null id, a missing provider, an unsupported
        /// virtual camera or a null device gives null. Known exceptions become an
        /// InvalidOperationException whose message is the code (CAMERA_IN_USE, the provider's
        /// ErrorCode, or CAMERA_PERMISSION_DENIED). That exception is raised through CameraError,
        /// and null is returned.
        /// </summary>
        private async Task<ICaptureDevice?> OpenInternalAsync(CaptureDeviceInfo id, CancellationToken ct = default)
        {
            try
            {
                if (id == null)
                    return null;

                // Waits up to 3 s for the last dead camera's background teardown before opening. A
                // timeout, a failure or cancellation of that wait is ignored, and the open goes
                // ahead.
                var cleanup = _deadCameraCleanupTask;
                if (cleanup != null && !cleanup.IsCompleted)
                {
                    try
                    {
                        await cleanup.WaitAsync(TimeSpan.FromSeconds(3), ct);
                    }
                    catch
                    {
                    }
                }

                ICameraProvider? provider = null;
                if (!_factory.TryGet(id.DeviceType, out provider) || provider == null)
                    return null;
                if (IsUnsupportedVirtualCamera(id.Name))
                    return null;

                var device = await provider.OpenAsync(id, ct);
                if (device == null)
                    return null;

                // Brightness 0, automatic resolution and Normal live-view quality count as
                // defaults and are not pushed to the device, and zoom is applied only where it is
                // supported. The resolution and quality calls are awaited, so a device error there
                // fails the whole open.
                var entity = _captureDeviceRepository.GetByUniqueId(id.UniqueId);
                if (entity != null)
                {
                    var zoom = entity.ToDigitalZoom();
                    var resolution = entity.ToCaptureResolution();
                    device.SetPreviewMirror(entity.PreviewMirror);
                    device.SetRotation(entity.Rotation);
                    device.SetResultMirror(entity.IsResultMirror);
                    if (entity.PreviewBrightness != 0)
                        device.SetPreviewBrightness(entity.PreviewBrightness);
                    if (device.SupportsDigitalZoom)
                        device.SetDigitalZoom(zoom);
                    if (!resolution.IsAuto)
                        await device.SetCaptureResolutionAsync(resolution);
                    if (entity.LiveViewQuality != LiveViewQuality.Normal)
                        await device.SetLiveViewQualityAsync(entity.LiveViewQuality);
                    // Runs after the stored settings are applied, so a subclass sees the device in
                    // its final state.
                    OnCameraOpened(device, entity);
                    // A record saved before device info was kept gets that info filled in once.
                    if (entity.CapturedDeviceInfo == null)
                    {
                        entity.CapturedDeviceInfo = id;
                        _captureDeviceRepository.Update(entity, false);
                    }
                }
                else
                {
                    // Only non-default starting values are pushed to the device; the record is
                    // stored either way.
                    var newEntity = NewCaptureDeviceEntity(id);
                    if (newEntity.Rotation != CameraRotation.None)
                        device.SetRotation(newEntity.Rotation);
                    if (newEntity.PreviewMirror != PreviewMirrorMode.None)
                        device.SetPreviewMirror(newEntity.PreviewMirror);
                    _captureDeviceRepository.Insert(newEntity);
                    OnCameraOpened(device, newEntity);
                }

                return device;
            }
            catch (CameraInUseException ex)
            {
                RaiseCameraError(new InvalidOperationException("CAMERA_IN_USE", ex));
                return null;
            }
            catch (CameraUnavailableException ex)
            {
                RaiseCameraError(new InvalidOperationException(ex.ErrorCode, ex));
                return null;
            }
            catch (UnauthorizedAccessException ex)
            {
                RaiseCameraError(new InvalidOperationException("CAMERA_PERMISSION_DENIED", ex));
                return null;
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (Exception ex)
            {
                RaiseCameraError(ex);
                return null;
            }
        }

        /// <summary>
        /// Adds a camera to the event list and leaves opening it to the reconnect watcher. It
        /// returns the active device only when that camera is already open, and null otherwise. Any
        /// other active device is torn down under the lock first, so the watcher starts from no
        /// camera.
        /// </summary>
        public async Task<ICaptureDevice?> AddCameraToEventAsync(CaptureDeviceInfo id, CancellationToken ct = default)
        {
            if (id == null)
                return null;
            if (_active != null && _active.Id.UniqueId == id.UniqueId)
                return _active;

            // A watcher already hunting this id means nothing more is done: the camera is neither
            // added to the list nor saved again.
            var reconnectCts = _eventReconnectCts;
            if (reconnectCts != null && !reconnectCts.IsCancellationRequested
                && string.Equals(_reconnectTargetUniqueId, id.UniqueId, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            StopReconnectWatcher("AddCameraToEvent: user picked " + id.UniqueId);
            await _cameraLock.WaitAsync(ct);
            try
            {
                if (_active != null && _active.Id.UniqueId != id.UniqueId)
                {
                    try
                    {
                        await _active.StopLiveViewAsync();
                    }
                    catch (Exception)
                    {
                    }
                    _active.Stop();
                    _active.DeviceChoicesChanged -= OnCurrentDeviceChoicesChanged;
                    _active.CameraTriggeredPhotoReceived -= OnDeviceCameraTriggeredPhoto;
                    if (_active is IDslrAdvancedSettings adv)
                        adv.SettingsChanged -= OnDslrSettingsChangedForSnapshot;
                    try
                    {
                        await _active.DisposeAsync();
                    }
                    catch (Exception)
                    {
                    }
                    _active = null;
                }
            }
            finally
            {
                _cameraLock.Release();
            }

            // CameraSelected and the list are saved after the lock is released. The list holds
            // each unique id only once.
            await _settingsService.SaveSettingAsync("CameraSelected", new PickerEntry(id.UniqueId, id.Name));
            if (!SelectedCameraList.Any(info => info.UniqueId == id.UniqueId))
                SelectedCameraList.Add(id);
            await PersistSelectedCameraListAsync();
            StartReconnectWatcher(id.UniqueId);
            return null;
        }

        /// <summary>
        /// Removes the camera from the event list. If it is the active one, this opens the first
        /// camera still listed. With none left, it tears the device down, forgets CameraSelected,
        /// and falls back to the cached DesktopEditing entry, then to a cached front camera.
        /// </summary>
        public async Task RemoveCameraFromEventAsync(CaptureDeviceInfo camera, CancellationToken ct = default)
        {
            if (camera == null)
                return;

            var listed = SelectedCameraList.FirstOrDefault(info => info.UniqueId == camera.UniqueId);
            if (listed != null)
                SelectedCameraList.Remove(listed);
            await PersistSelectedCameraListAsync();

            if (_active == null || _active.Id.UniqueId != camera.UniqueId)
                return;

            // OpenAsync stops and disposes the removed camera as part of switching.
            var next = SelectedCameraList.FirstOrDefault();
            if (next != null)
            {
                await OpenAsync(next, ct);
                return;
            }

            var removedCamera = _active;
            // _active is cleared before teardown, so readers stop seeing the device while it is
            // disposed. Each teardown step ignores its own failure.
            _active = null;
            try
            {
                await removedCamera.StopLiveViewAsync();
            }
            catch
            {
            }
            try
            {
                removedCamera.Stop();
            }
            catch
            {
            }
            try
            {
                await removedCamera.DisposeAsync();
            }
            catch
            {
            }
            await _settingsService.RemoveSettingAsync("CameraSelected", false);

            var desktop = _cacheCameraList.FirstOrDefault(c => c.DeviceType?.Value == "DesktopEditing");
            if (desktop != null)
            {
                await OpenAsync(desktop, ct);
                return;
            }

            var defaultCamera = _cacheCameraList.FirstOrDefault(c => c.Position == CameraPosition.Front);
            if (defaultCamera != null)
                await OpenAsync(defaultCamera, ct);
        }

        private async Task PersistSelectedCameraListAsync()
        {
            var entries = SelectedCameraList.Select(info => new PickerEntry(info.UniqueId, info.Name)).ToList();
            await _settingsService.SaveSettingAsync("CameraSelectedList", entries);
        }

        /// <summary>
        /// Uses the in-memory list, and falls back to the saved CameraSelectedList ids only when
        /// that list is empty.
        /// </summary>
        public IReadOnlyList<string> GetAddedCameraIds()
        {
            if (SelectedCameraList.Count > 0)
                return SelectedCameraList.Select(info => info.UniqueId).ToList();

            var saved = _settingsService.GetValue<List<PickerEntry>>("CameraSelectedList");
            return saved?.Select(p => p.Value).ToList() ?? new List<string>();
        }

        /// <summary>
        /// Tries the preferred camera first, then each other added camera found in the cached list,
        /// in list order. Unless the preferred camera is DesktopEditing, it then tries the
        /// DesktopEditing entry, then a front camera that is not the preferred one. Example: A
        /// fails, the list is [A,B,C] and C is not enumerated, so B is tried, C is skipped, then
        /// DesktopEditing.
        /// </summary>
        protected async Task<ICaptureDevice?> TryOpenWithFallbackChainAsync(CaptureDeviceInfo preferred, CancellationToken ct = default)
        {
            if (preferred == null)
                return null;

            var opened = await OpenAsync(preferred, ct);
            if (opened != null)
                return opened;

            var others = GetAddedCameraIds()
                .Where(uid => uid != preferred.UniqueId)
                .Select(uid => _cacheCameraList.FirstOrDefault(c => c.UniqueId == uid))
                .Where(c => c != null)
                .ToList();
            foreach (var camera in others)
            {
                opened = await OpenAsync(camera!, ct);
                if (opened != null)
                    return opened;
            }

            if (preferred.DeviceType?.Value != "DesktopEditing")
            {
                var desktop = _cacheCameraList.FirstOrDefault(c => c.DeviceType?.Value == "DesktopEditing");
                if (desktop != null)
                    return await OpenAsync(desktop, ct);

                var defaultCamera = _cacheCameraList.FirstOrDefault(c => c.Position == CameraPosition.Front && c.UniqueId != preferred.UniqueId);
                if (defaultCamera != null)
                    return await OpenAsync(defaultCamera, ct);
            }
            return null;
        }

        /// <summary>
        /// ConditionalAttribute drops calls to this method, and the evaluation of their argument,
        /// unless DEBUG or DEVICELOG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        [Conditional("DEVICELOG")]
        private static void Log(string msg)
        {
            Trace.WriteLine(msg);
        }

        /// <summary>
        /// Reports camera_ready once, on the first preview frame, then detaches. If no frame ever
        /// arrives, the handler stays on that device.
        /// </summary>
        private void WatchFirstPreviewFrameForFunnel(ICaptureDevice device)
        {
            var cameraType = device.Id?.DeviceType?.Value;
            EventHandler<PreviewFrame>? handler = null;
            handler = (_, _) =>
            {
                device.PreviewFrameReady -= handler;
                _funnelEvents.Report("camera_ready", cameraType, _eventManagement.CurrentEvent?.CloudId);
            };
            device.PreviewFrameReady += handler;
        }

        /// <summary>
        /// The login state is not read: both login and logout rebuild the gallery from succeeded
        /// results on a background task, and results whose image media cannot be found are left
        /// out. The collection is then refilled on the main thread.
        /// </summary>
        private void Auth_LoginStatusChanged(object? sender, bool e)
        {
            Task.Run(() =>
            {
                var mediaProcessor = _fileTypeMapper.GetMediaProcessorService(MediaType.Image);
                var vms = new List<IGalleryItemBase>();
                foreach (var result in _captureResultRepository.GetAllSucceeded())
                {
                    var media = mediaProcessor.GetByLocalId(result.ResultMediaLocalId);
                    if (media?.ResponseObject != null)
                    {
                        vms.Add(new CaptureResultViewModel(result) { AspectRatio = media.ResponseObject.AspectRatio });
                    }
                }
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    AllResults.Clear();
                    foreach (var vm in vms)
                        AllResults.Add(vm);
                });
            });
        }

        /// <summary>
        /// Runs the open flow on a background task and raises the counter while it runs, for
        /// OnCameraPermissionGranted to check. Exposure sync runs afterwards even if the flow
        /// threw.
        /// </summary>
        private void OnCurrentEventChanged(object? sender, EventLocalEntity e)
        {
            Task.Run(async () =>
            {
                Interlocked.Increment(ref _eventOpenRuns);
                try
                {
                    await OnCurrentEventChangedCoreAsync(e);
                }
                finally
                {
                    Interlocked.Decrement(ref _eventOpenRuns);
                    await SyncPhotographerExposureAsync("etkinlik değişti");
                }
            });
        }

        /// <summary>
        /// Reruns the event flow only when there is a current event, no real camera is open (none,
        /// or only DesktopEditing), and no event flow is running.
        /// </summary>
        private void OnCameraPermissionGranted(object? sender, EventArgs e)
        {
            var currentEvent = _eventManagement.CurrentEvent;
            if (currentEvent == null)
                return;
            if (_active != null && _active.Id?.DeviceType?.Value != "DesktopEditing")
                return;
            if (Volatile.Read(ref _eventOpenRuns) > 0)
                return;
            Trace.WriteLine("[CaptureService] camera permission granted — opening event camera");
            OnCurrentEventChanged(this, currentEvent);
        }

        /// <summary>
        /// Picks and opens the camera for a new event. A null event disposes the device. Without
        /// permission only DesktopEditing opens, with a permission error. Otherwise it auto-opens
        /// or watches for the saved camera, and if none is saved it picks the first default camera.
        /// The crash guard skips a camera whose earlier auto-opens died.
        /// </summary>
        private async Task OnCurrentEventChangedCoreAsync(EventLocalEntity e)
        {
            Trace.WriteLine("[CaptureService] OnCurrentEventChanged ENTER eventLocalId=" + (e?.LocalId.ToString() ?? "(null)"));
            StopReconnectWatcher("event change");
            string? stickyId = null;

            if (e == null)
            {
                if (_active != null)
                    await _active.DisposeAsync();
                _active = null;
                return;
            }

            try
            {
                if (!await _cameraPermissionService.EnsureCameraPermissionAsync())
                {
                    // Without camera permission only DesktopEditing is opened, without preview,
                    // and the permission error goes out first so the flag is set when the
                    // disconnect message is chosen.
                    var desktopOnly = (await EnumerateAllAsync()).ToList()
                        .FirstOrDefault(c => c.DeviceType?.Value == "DesktopEditing");
                    if (desktopOnly != null)
                    {
                        RaiseCameraError(new InvalidOperationException("CAMERA_PERMISSION_DENIED"));
                        await OpenAsync(desktopOnly, false);
                    }
                    return;
                }

                SelectedCameraList.Clear();
                var cameras = (await EnumerateAllAsync()).ToList();
                // An empty first enumeration is retried once after 2 s. By then the one-second
                // cache window has passed, so the retry really enumerates again.
                if (cameras.Count == 0)
                {
                    await Task.Delay(2000);
                    cameras = (await EnumerateAllAsync()).ToList();
                }

                // The saved camera is CameraSelected, or else the first non-empty
                // CameraSelectedList entry.
                var selectedId = _settingsService.GetValue<PickerEntry>("CameraSelected")?.Value;
                if (selectedId == null)
                {
                    var firstListed = _settingsService.GetValue<List<PickerEntry>>("CameraSelectedList")
                        ?.FirstOrDefault(p => !string.IsNullOrEmpty(p?.Value));
                    if (firstListed != null)
                        selectedId = firstListed.Value;
                }
                stickyId = selectedId;
                Trace.WriteLine($"[CaptureService] OnCurrentEventChanged: cameras={cameras.Count} selectedId={selectedId ?? "(none)"}");

                var crashedId = ReadCrashedAutoOpenId();
                if (selectedId != null)
                {
                    // Only the saved camera's own crash record stops this flow. No watcher starts,
                    // so the camera stays closed until it is picked by hand.
                    if (crashedId != null && crashedId == selectedId)
                    {
                        Trace.WriteLine("[CaptureService] auto-open SKIPPED: previous auto-open of sticky '" + selectedId + "' never returned (process died while opening) — pick a camera manually in settings to retry");
                        return;
                    }

                    // If the saved camera is not enumerated, or its open fails, the watcher keeps
                    // looking for it.
                    var sticky = cameras.FirstOrDefault(c => c.UniqueId == selectedId);
                    if (sticky != null)
                        await AutoOpenAsync(sticky, "sticky", false);
                    if (_active == null || _active.Id.UniqueId != selectedId)
                        StartReconnectWatcher(selectedId);
                    return;
                }

                if (cameras.Count == 0)
                    return;

                // Virtual and unsupported cameras and the crashed id are never chosen as a
                // first-time default.
                bool IsAutoOpenCandidate(CaptureDeviceInfo c) =>
                    !IsVirtualCamera(c.UniqueId) && !IsUnsupportedVirtualCamera(c.Name) && c.UniqueId != crashedId;

                // Preference order: a front webcam, then any webcam, then DesktopEditing.
                var firstDefault = cameras.FirstOrDefault(c => c.DeviceType?.Value == "Webcam" && c.Position == CameraPosition.Front && IsAutoOpenCandidate(c))
                    ?? cameras.FirstOrDefault(c => c.DeviceType?.Value == "Webcam" && IsAutoOpenCandidate(c))
                    ?? cameras.FirstOrDefault(c => c.DeviceType?.Value == "DesktopEditing" && IsAutoOpenCandidate(c));
                if (firstDefault == null)
                    return;

                Trace.WriteLine($"[FIRSTAI] {DateTime.UtcNow:HH:mm:ss.fff} varsayilan kamera aciliyor: {firstDefault.Name}");
                await AutoOpenAsync(firstDefault, "first-time default", false);
                if (_active != null && _active.Id?.UniqueId == firstDefault.UniqueId)
                    return;

                // After a permission failure the DesktopEditing entry is opened. The watcher
                // starts only when nothing at all opened, so a DesktopEditing fallback means no
                // watcher.
                if (_lastOpenFailedOnPermission && _active == null)
                {
                    var desktop = cameras.FirstOrDefault(c => c.DeviceType?.Value == "DesktopEditing");
                    if (desktop != null)
                        await OpenAsync(desktop, false);
                }
                if (_active == null)
                    StartReconnectWatcher(firstDefault.UniqueId);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[CaptureService] OnCurrentEventChanged error: " + ex.GetType().Name + ": " + ex.Message);
                Trace.WriteLine("[CaptureService] OnCurrentEventChanged stack: " + string.Join(" | ", (ex.StackTrace ?? string.Empty).Split('\n').Take(6).Select(l => l.Trim())));
                // After an unexpected error the saved camera is still watched for, as long as
                // nothing opened.
                if (stickyId != null && _active == null)
                {
                    Trace.WriteLine("[CaptureService] OnCurrentEventChanged error path — starting reconnect watcher for sticky '" + stickyId + "'");
                    StartReconnectWatcher(stickyId);
                }
            }
        }

        /// <summary>
        /// Replaces any running watcher. The old one stops, and the new target and token are set
        /// before the loop starts, so the loop's first target check passes. ReconnectStateChanged
        /// then tells listeners that IsReconnecting changed.
        /// </summary>
        private void StartReconnectWatcher(string uniqueId)
        {
            StopReconnectWatcher("starting new watcher");
            _reconnectTargetUniqueId = uniqueId;
            var cts = new CancellationTokenSource();
            _eventReconnectCts = cts;
            RaiseReconnectStateChanged();
            Task.Run(() => ReconnectWatcherLoopAsync(uniqueId, cts));
        }

        /// <summary>
        /// Lets a loop stop only its own watcher; a newer watcher that has replaced it keeps
        /// running.
        /// </summary>
        private void StopReconnectWatcherIfCurrent(CancellationTokenSource cts, string reason)
        {
            if (_eventReconnectCts != cts)
                return;
            StopReconnectWatcher(reason);
        }

        /// <summary>
        /// The fields are cleared before cancelling, so IsReconnecting and the loop's target check
        /// see the stop at once. The state event fires only when a watcher actually stopped.
        /// </summary>
        private void StopReconnectWatcher(string reason)
        {
            var cts = _eventReconnectCts;
            _eventReconnectCts = null;
            _reconnectTargetUniqueId = null;
            if (cts == null)
                return;
            try
            {
                cts.Cancel();
            }
            catch
            {
            }
            try
            {
                cts.Dispose();
            }
            catch
            {
            }
            RaiseReconnectStateChanged();
        }

        /// <summary>
        /// Polls fresh enumerations for the target and auto-opens it with preview when it appears.
        /// The waits between tries run 500, 1000, 2000, 4000 and 8000 ms, then 10000 ms each. The
        /// loop exits when the target changes, the camera becomes active, it turns out to be an
        /// unsupported virtual camera, or the token is cancelled.
        /// </summary>
        private async Task ReconnectWatcherLoopAsync(string uniqueId, CancellationTokenSource cts)
        {
            var ct = cts.Token;
            IGoProConnectionService? goProProvider = null;
            try
            {
                // For a camera the Bluetooth connection service already knows, each try starts
                // with a Bluetooth scan; if the provider lookup fails, no scan is run.
                if (SupportedCameraTypes.Contains(CameraType.GoPro.Id)
                    && _factory.Get(CameraType.GoPro) is IGoProConnectionService goPro
                    && goPro.IsKnownGoPro(uniqueId))
                {
                    goProProvider = goPro;
                }
            }
            catch
            {
            }

            var iteration = 0;
            var backoffMs = ReconnectWatcherInitialBackoffMs;
            while (!ct.IsCancellationRequested)
            {
                iteration++;
                // StopReconnectWatcher nulls the target field, so a stopped watcher also exits
                // here, even before its cancellation is seen.
                if (_reconnectTargetUniqueId != uniqueId)
                {
                    StopReconnectWatcherIfCurrent(cts, "watcher exit: target changed (was " + uniqueId + ")");
                    return;
                }
                if (_active != null && _active.Id.UniqueId == uniqueId)
                {
                    StopReconnectWatcherIfCurrent(cts, "watcher exit: " + uniqueId + " already active");
                    return;
                }

                try
                {
                    if (goProProvider != null)
                    {
                        try
                        {
                            await goProProvider.ScanBluetoothAsync(true);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // The cache is invalidated first, so a camera that just appeared is not hidden
                    // by an enumeration up to a second old.
                    InvalidateCameraListCache();
                    var cameras = (await EnumerateAllAsync(ct)).ToList();
                    var camera = cameras.FirstOrDefault(c => c.UniqueId == uniqueId);
                    if (camera != null && IsUnsupportedVirtualCamera(camera.Name))
                    {
                        Trace.WriteLine($"[CaptureService] Reconnect watcher: '{camera.Name}' ({uniqueId}) is an unsupported virtual camera (#836) - stopping, pick another camera");
                        StopReconnectWatcherIfCurrent(cts, "unsupported virtual camera (#836)");
                        return;
                    }
                    if (camera != null)
                    {
                        await AutoOpenAsync(camera, $"reconnect watcher iter {iteration}", true, ct);
                        if (_active != null && _active.Id.UniqueId == uniqueId)
                        {
                            StopReconnectWatcherIfCurrent(cts, "watcher exit: reopened " + camera.Name);
                            return;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception)
                {
                }

                try
                {
                    await Task.Delay(backoffMs, ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                backoffMs = Math.Min(backoffMs * 2, ReconnectWatcherIntervalMs);
            }
            StopReconnectWatcherIfCurrent(cts, "watcher loop ended for " + uniqueId);
        }

        /// <summary>
        /// An async void event handler. Every exception is caught here, because one escaping an
        /// async void method is rethrown on the synchronization context and can end the process.
        /// </summary>
        private async void OnDeviceConnectionStatusChanged(object? sender, DeviceEventArgs e)
        {
            try
            {
                await OnDeviceConnectionStatusChangedCore(e);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A disconnect of a camera that is not active is only forwarded. For the active camera,
        /// the device is dropped, told it was disconnected, torn down in the background, and
        /// watched for if permission allows. A connect reopens the camera only when it is the saved
        /// CameraSelected one.
        /// </summary>
        private async Task OnDeviceConnectionStatusChangedCore(DeviceEventArgs e)
        {
            if (!e.IsConnected)
            {
                if (_active == null || !_active.Id.UniqueId.Equals(e.DeviceInfo?.UniqueId))
                {
                    DeviceConnectionStatusChanged?.Invoke(this, e);
                    return;
                }

                // _active is cleared before any await, so capture guards see the loss at once.
                // ReconnectStateChanged wakes AwaitCaptureWithDisconnectGuardAsync.
                var failedUniqueId = e.DeviceInfo?.UniqueId;
                var deadCam = _active;
                _active = null;
                PendingSettingsMismatch = null;
                RaiseReconnectStateChanged();
                try
                {
                    deadCam?.NotifyDisconnected();
                }
                catch
                {
                }

                if (deadCam != null)
                {
                    // The teardown handle is kept so the next OpenInternalAsync can wait on it
                    // briefly before opening hardware that may still be releasing.
                    _deadCameraCleanupTask = Task.Run(async () =>
                    {
                        try
                        {
                            await deadCam.StopLiveViewAsync();
                            deadCam.Stop();
                            await deadCam.DisposeAsync();
                        }
                        catch (Exception)
                        {
                        }
                    });
                }

                // Without permission no watcher starts; the notice is forwarded and the camera is
                // not reopened.
                if (!await _cameraPermissionService.EnsureCameraPermissionAsync())
                {
                    DeviceConnectionStatusChanged?.Invoke(this, e);
                    return;
                }
                if (!string.IsNullOrEmpty(failedUniqueId))
                    StartReconnectWatcher(failedUniqueId);
            }
            else
            {
                if (!await _cameraPermissionService.EnsureCameraPermissionAsync())
                {
                    DeviceConnectionStatusChanged?.Invoke(this, e);
                    return;
                }

                // Only the saved CameraSelected camera reopens on connect. The cache is
                // invalidated so the new device shows up in the enumeration.
                var savedPicker = _settingsService.GetValue<PickerEntry>("CameraSelected");
                if (savedPicker != null && e.DeviceInfo?.UniqueId == savedPicker.Value)
                {
                    InvalidateCameraListCache();
                    var camera = (await EnumerateAllAsync()).ToList().FirstOrDefault(c => c.UniqueId == savedPicker.Value);
                    if (camera != null)
                        await OpenAsync(camera);
                }
            }
            // The host gets the notice after this handling, so it sees the state after any reopen
            // or watcher start.
            DeviceConnectionStatusChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Within one second of the last enumeration this returns the cache. Otherwise it asks each
        /// supported provider in CameraType.GetAll order, replaces the cache and records newly seen
        /// devices. A provider exception reaches the caller and leaves the cache as it was.
        /// </summary>
        public async Task<IReadOnlyList<CaptureDeviceInfo>> EnumerateAllAsync(CancellationToken ct = default)
        {
            if (_dtCameraListCached.AddSeconds(1) > DateTime.UtcNow)
                return _cacheCameraList;

            var list = new List<CaptureDeviceInfo>();
            foreach (var type in CameraType.GetAll())
            {
                if (!SupportedCameraTypes.Contains(type.Id))
                    continue;
                var devices = await _factory.Get(type).EnumerateAsync(ct);
                list.AddRange(devices);
            }
            _cacheCameraList = list;
            _dtCameraListCached = DateTime.UtcNow;
            RegisterSeenDevices(list);
            return list;
        }

        /// <summary>
        /// Skips the cache and leaves it unchanged. A null type or a missing provider gives an
        /// empty list.
        /// </summary>
        public async Task<IReadOnlyList<CaptureDeviceInfo>> EnumerateAllOfTypeAsync(CameraType type, CancellationToken ct = default)
        {
            if (type == null)
                return new List<CaptureDeviceInfo>();

            ICameraProvider? provider = null;
            if (!_factory.TryGet(type, out provider) || provider == null)
                return new List<CaptureDeviceInfo>();

            var devices = await provider.EnumerateAsync(ct);
            RegisterSeenDevices(devices);
            return devices.ToList();
        }

        /// <summary>
        /// Runs only while logged in. It inserts a record for each new unique id and fills device
        /// info into older records that lack it. Each check and insert happens under the lock, so
        /// two enumerations cannot insert the same id twice, and a failure on one device skips only
        /// that device.
        /// </summary>
        private void RegisterSeenDevices(IEnumerable<CaptureDeviceInfo> devices)
        {
            if (devices == null || !_auth.IsLoggedIn)
                return;

            lock (_registerSeenDevicesLock)
            {
                foreach (var device in devices)
                {
                    if (string.IsNullOrEmpty(device?.UniqueId))
                        continue;
                    try
                    {
                        var entity = _captureDeviceRepository.GetByUniqueId(device.UniqueId);
                        if (entity == null)
                        {
                            _captureDeviceRepository.Insert(NewCaptureDeviceEntity(device));
                        }
                        else if (entity.CapturedDeviceInfo == null)
                        {
                            entity.CapturedDeviceInfo = device;
                            _captureDeviceRepository.Update(entity, false);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The result is stamped with the device open at this moment; with none open it has no
        /// device info.
        /// </summary>
        public CaptureResultEntity GenerateNewCaptureSession(CaptureRequest request)
        {
            var entity = new CaptureResultEntity(request);
            var camera = SelectedCamera;
            if (camera != null)
                entity.CapturedDeviceInfo = camera.Id;
            _captureResultRepository.Insert(entity);
            return entity;
        }

        public async Task CancelCaptureAsync()
        {
            _ctsRecord?.Cancel();
        }

        /// <summary>
        /// CaptureResultSynced fires only when the repository reports success.
        /// </summary>
        public void MarkAsSynced(int localId, string cloudId)
        {
            var response = CaptureResultRepository.MarkAsSynced(localId, cloudId);
            if (response.Success)
                CaptureResultSynced?.Invoke(this, response.ResponseObject);
        }

        /// <summary>
        /// An empty enumeration or an unknown id does nothing; OpenAsync reports its own open
        /// failures.
        /// </summary>
        public async void SetEventSelectedCamera(string value)
        {
            var cameras = (await EnumerateAllAsync()).ToList();
            if (cameras.Count == 0)
                return;
            var camera = cameras.FirstOrDefault(c => c.UniqueId == value);
            if (camera == null)
                return;
            await OpenAsync(camera);
        }

        public CaptureResultEntity ApproveCapture(CaptureResultEntity entity)
        {
            entity.ApproveCaptureImage();
            return CaptureResultRepository.Update(entity, false).ResponseObject;
        }

        /// <summary>
        /// The internal-camera message is used only for Webcam devices on Android or iOS whose id
        /// lacks the "usb_" prefix; everything else gets the generic disconnect key.
        /// </summary>
        private static string ResolveDisconnectMessageKey(CaptureDeviceInfo? deviceInfo)
        {
            var platform = DeviceInfo.Current.Platform;
            var isInternalMobileCamera =
                (platform == DevicePlatform.Android || platform == DevicePlatform.iOS)
                && deviceInfo?.DeviceType?.Value == "Webcam"
                && !(deviceInfo.UniqueId?.StartsWith("usb_", StringComparison.OrdinalIgnoreCase) ?? false);
            return isInternalMobileCamera ? "CameraErrorDisconnectedInternal" : "CameraErrorDisconnected";
        }

        /// <summary>
        /// Either the guard's abort or the session's cancel ends the wait. The linked source is
        /// disposed only after the device call returns.
        /// </summary>
        private static async Task<CaptureResult> WaitForCameraTriggeredPhotoAsync(ICaptureDevice cam, CancellationToken abort, CancellationToken sessionCancel)
        {
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(abort, sessionCancel);
            return await cam.WaitForCameraTriggeredPhotoAsync(linked.Token).ConfigureAwait(false);
        }

        private static async Task<CaptureResult> RecordCameraTriggeredVideoAsync(ICaptureDevice cam, TimeSpan max, CancellationToken abort, CancellationToken sessionCancel)
        {
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(abort, sessionCancel);
            return await cam.RecordCameraTriggeredVideoAsync(max, linked.Token).ConfigureAwait(false);
        }

        /// <summary>
        /// Races the capture against camera loss and, by default, a 70 s hard deadline; if the
        /// capture finishes first, its result is returned. After a loss seen during the capture it
        /// waits 2 s more for a late success. Otherwise it cancels the capture's token and returns
        /// a failed Timeout result. That result carries the disconnect key if loss was seen, else
        /// CameraErrorTimeout.
        /// </summary>
        private async Task<CaptureResult> AwaitCaptureWithDisconnectGuardAsync(
            Func<CancellationToken, Task<CaptureResult>> captureFactory,
            CaptureDeviceInfo deviceInfo,
            bool applyHardDeadline = true)
        {
            var abortCts = new CancellationTokenSource();
            var captureTask = captureFactory(abortCts.Token);
            var disconnectTcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

            // No device counts as lost. While a reconnect runs, the camera counts as lost unless
            // it is DesktopEditing.
            bool IsCameraLost()
            {
                var camera = SelectedCamera;
                if (camera == null)
                    return true;
                if (IsReconnecting)
                    return camera.Id?.DeviceType?.Value != "DesktopEditing";
                return false;
            }

            EventHandler onReconnectStateChanged = (_, _) =>
            {
                if (IsCameraLost())
                    disconnectTcs.TrySetResult();
            };
            // Subscribing before the first check means a loss between the two cannot be missed.
            ReconnectStateChanged += onReconnectStateChanged;
            try
            {
                var preAborted = false;
                // A camera already lost at the start sets preAborted, which skips the grace wait
                // below.
                if (IsCameraLost())
                {
                    preAborted = true;
                    disconnectTcs.TrySetResult();
                }

                // With the deadline off, a TaskCompletionSource that is never completed takes its
                // place, so only the capture or a loss can win the race.
                var deadline = applyHardDeadline
                    ? Task.Delay(TimeSpan.FromSeconds(CaptureHardDeadlineSeconds))
                    : new TaskCompletionSource().Task;

                if (await Task.WhenAny(captureTask, disconnectTcs.Task, deadline).ConfigureAwait(false) == captureTask)
                {
                    abortCts.Dispose();
                    return await captureTask.ConfigureAwait(false);
                }

                var disconnected = disconnectTcs.Task.IsCompleted;
                if (disconnected && !preAborted)
                {
                    // A late result counts only if the task finished successfully within the 2 s
                    // and its result has Success set.
                    if (await Task.WhenAny(captureTask, Task.Delay(CaptureGraceAfterDisconnectMs)).ConfigureAwait(false) == captureTask
                        && captureTask.IsCompletedSuccessfully)
                    {
                        var lateResult = captureTask.Result;
                        if (lateResult != null && lateResult.Success)
                        {
                            abortCts.Dispose();
                            return lateResult;
                        }
                    }
                }

                // Cancelling asks the capture to stop. The abandoned task's exception is read in a
                // continuation so it does not go unobserved. The token source is disposed only
                // once the capture ends, because the capture may still be using its token.
                try
                {
                    abortCts.Cancel();
                }
                catch
                {
                }
                _ = captureTask.ContinueWith(t =>
                {
                    _ = t.Exception;
                    abortCts.Dispose();
                }, TaskScheduler.Default);

                return new CaptureResult(
                    false,
                    CaptureResultCode.Timeout,
                    deviceInfo,
                    CaptureMode.Photo,
                    null,
                    null,
                    DateTimeOffset.Now,
                    disconnected ? ResolveDisconnectMessageKeyWithPermission(deviceInfo) : "CameraErrorTimeout");
            }
            finally
            {
                ReconnectStateChanged -= onReconnectStateChanged;
            }
        }

        /// <summary>
        /// Returns false when the request's media type differs from the media's; a result without a
        /// request accepts any media. The camera is not notified on this path.
        /// </summary>
        public bool CompleteCaptureFromMedia(CaptureResultEntity entity, MediaLocalEntity media)
        {
            ArgumentNullException.ThrowIfNull(entity);
            ArgumentNullException.ThrowIfNull(media);
            if (entity.Request != null && entity.Request.MediaType != media.MediaType)
                return false;
            AttachCapturedMedia(entity, media, false);
            return true;
        }

        /// <summary>
        /// Links the media to the result, records local completion, reports first_capture and
        /// forwards upload progress until sync completes. Media already synced with a cloud object
        /// completes at once and both handlers are detached. With notifyCamera set, the device open
        /// at this moment is told on a background task.
        /// </summary>
        private void AttachCapturedMedia(CaptureResultEntity entity, MediaLocalEntity media, bool notifyCamera)
        {
            EventHandler progressHandler = (_, _) =>
            {
                entity.ReportMediaUploadProgress(media.CurrentSyncStatus == SyncStatus.Syncing, media.CloudSyncronizationProgress);
            };
            media.SyncStatusUpdated += progressHandler;

            EventHandler? completedHandler = null;
            completedHandler = (_, _) =>
            {
                media.SyncStatusUpdated -= progressHandler;
                MediaSyncCompleted(media, entity);
                media.SyncCompleted -= completedHandler;
            };
            media.SyncCompleted += completedHandler;

            entity.ResultMediaCloudId = null;
            entity.ResultMediaLocalId = media.LocalId;
            _captureResultRepository.MarkAsLocalCaptureCompleted(entity, media.LocalId);
            _funnelEvents.Report("first_capture", (entity.Request?.MediaType ?? media.MediaType).ToString(), _eventManagement.CurrentEvent?.CloudId);

            if (media.CurrentSyncStatus == SyncStatus.Synced && media.IsCloudObjectExist)
            {
                media.SyncCompleted -= completedHandler;
                media.SyncStatusUpdated -= progressHandler;
                MediaSyncCompleted(media, entity);
            }

            var capturedCamera = SelectedCamera;
            if (notifyCamera && capturedCamera != null)
                Task.Run(() => capturedCamera.NotifyCaptureCompletedAsync(default));
        }

        /// <summary>
        /// Ignores senders that are not results. When the media lookup fails the aspect ratio
        /// defaults to 1.33, and the new item is inserted at the top on the main thread.
        /// </summary>
        private void Entity_ProcessCompleted(object? sender, EventArgs e)
        {
            if (sender is not CaptureResultEntity entity)
                return;

            var mediaType = entity.Request?.MediaType ?? MediaType.Image;
            var media = _fileTypeMapper.GetMediaProcessorService(mediaType)?.GetByLocalId(entity.ResultMediaLocalId);
            var vm = new CaptureResultViewModel(entity)
            {
                AspectRatio = media?.ResponseObject?.AspectRatio ?? 1.33,
            };
            MainThread.BeginInvokeOnMainThread(() => AllResults.Insert(0, vm));
        }

        /// <summary>
        /// With no open camera this returns 0. The stored value wins, and the device's own value is
        /// used only when the camera has no record.
        /// </summary>
        public int GetSelectedCameraBrightness()
        {
            var uniqueId = _active?.Id?.UniqueId;
            if (string.IsNullOrEmpty(uniqueId))
                return 0;
            var entity = _captureDeviceRepository.GetByUniqueId(uniqueId);
            if (entity == null)
                return _active?.PreviewBrightness ?? 0;
            return entity.PreviewBrightness;
        }

        /// <summary>
        /// Checks the container signature in the first bytes: the EBML header at the start, or
        /// "ftyp" at offset 4. EBML under a name other than .webm or .mkv becomes .webm, and ftyp
        /// under .webm or .mkv becomes .mp4. Example: data starting 1A 45 DF A3 named ".mp4" gives
        /// ".webm", and the same data named ".mkv" stays ".mkv". Fewer than 12 bytes leaves the
        /// extension as it is.
        /// </summary>
        private static string ReconcileVideoExtension(byte[] data, string currentExt)
        {
            if (data == null || data.Length < 12)
                return currentExt;

            var isEbml = data[0] == 0x1A && data[1] == 0x45 && data[2] == 0xDF && data[3] == 0xA3;
            var isMp4 = data[4] == (byte)'f' && data[5] == (byte)'t' && data[6] == (byte)'y' && data[7] == (byte)'p';
            var isMatroskaExt = currentExt.Equals(".webm", StringComparison.OrdinalIgnoreCase)
                             || currentExt.Equals(".mkv", StringComparison.OrdinalIgnoreCase);
            if (isEbml && !isMatroskaExt)
                return ".webm";
            if (isMp4 && isMatroskaExt)
                return ".mp4";
            return currentExt;
        }

        protected virtual void OnCameraOpened(ICaptureDevice device, CaptureDeviceEntity entity)
        {
        }

        protected ICaptureDevice? ActiveCaptureDevice => _active;

        protected CaptureDeviceRepository CaptureDeviceRepository => _captureDeviceRepository;

        public virtual bool CanUseAutomaticRotation => false;

        public virtual bool IsSelectedCameraRotationAutomatic => false;

        /// <summary>
        /// The base only turns the device. The rotation is stored only if the device then raises
        /// DeviceChoicesChanged.
        /// </summary>
        public virtual void SetSelectedCameraRotationManually(CameraRotation rotation)
        {
            _active?.SetRotation(rotation);
        }

        public virtual void ResetSelectedCameraRotationToAutomatic()
        {
        }

        /// <summary>
        /// Saves the choices a device reports to the record named in the event. Under automatic
        /// rotation, the stored manual rotation is kept. Mirror, rotation, result mirror and
        /// brightness go in one update with false. Zoom, resolution and live-view quality are each
        /// saved in their own update with true, and only when the event carries a value that
        /// differs from the stored one.
        /// </summary>
        protected void OnCurrentDeviceChoicesChanged(object? sender, DeviceChoiceEventArgs e)
        {
            var entity = _captureDeviceRepository.GetByUniqueId(e.DeviceInfo.UniqueId);
            if (entity == null)
                return;

            var rotation = e.IsAutomaticRotation ? entity.Rotation : e.Rotation;
            if (entity.PreviewMirror != e.PreviewMirror
                || entity.Rotation != rotation
                || entity.IsResultMirror != e.IsResultMirror
                || entity.PreviewBrightness != e.PreviewBrightness)
            {
                entity.PreviewMirror = e.PreviewMirror;
                entity.Rotation = rotation;
                entity.IsResultMirror = e.IsResultMirror;
                entity.PreviewBrightness = e.PreviewBrightness;
                _captureDeviceRepository.Update(entity, false);
            }

            if (e.DigitalZoom is { } zoom && zoom != entity.ToDigitalZoom())
            {
                entity.SetDigitalZoom(zoom);
                _captureDeviceRepository.Update(entity, true);
            }

            if (e.CaptureResolution is { } resolution && resolution != entity.ToCaptureResolution())
            {
                entity.SetCaptureResolution(resolution);
                _captureDeviceRepository.Update(entity, true);
            }

            if (e.LiveViewQuality is { } quality && quality != entity.LiveViewQuality)
            {
                entity.LiveViewQuality = quality;
                _captureDeviceRepository.Update(entity, true);
            }
        }

        private static string FormatZoomForLog(DigitalZoom z)
        {
            return string.Create(CultureInfo.InvariantCulture,
                $"zoom={z.Zoom:0.0} center=({z.CenterX:0.###},{z.CenterY:0.###}) aspect={z.PreviewAspect:0.###}");
        }

        /// <summary>
        /// Flags STALE-ASPECT when an active zoom's stored aspect differs from the live one by more
        /// than 1% relative. Example: stored 1.333 and live 1.5 differ by about 12.5%, so it is
        /// flagged; stored 1.333 and live 1.34 differ by about 0.5%, so it is not.
        /// </summary>
        private static string FormatAspectSourceForLog(DigitalZoom stored, double liveAspect)
        {
            var stale = stored.IsActive
                && stored.PreviewAspect > 0d
                && liveAspect > 0d
                && Math.Abs(liveAspect - stored.PreviewAspect) / stored.PreviewAspect > 0.01;
            return string.Create(CultureInfo.InvariantCulture,
                $"storedAspect={stored.PreviewAspect:0.###} liveAspect={liveAspect:0.###}{(stale ? " STALE-ASPECT" : "")}");
        }

        /// <summary>
        /// Settings-change handler: persists the current settings snapshot,
        /// then runs the image-quality/shutter escape and the settings profile
        /// gate in the background.
        /// </summary>
        private void OnDslrSettingsChangedForSnapshot(object? sender, EventArgs e)
        {
            // The snapshot is written before the gates start. While the gate has not handled this
            // camera, that write leaves LastUsedSettingsJson untouched, so the gate still compares
            // against the previous session's profile.
            if (sender is not ICaptureDevice dev)
                return;
            try
            {
                PersistDslrSettingsSnapshot(dev);
            }
            catch
            {
            }
            Task.Run(() => TryEscapeRawImageQualityAsync(dev));
            Task.Run(() => TryEvaluateSettingsProfileGateAsync(dev));
        }

        /// <summary>
        /// Manual re-check entry point. Re-arms the per-camera escape gates so
        /// the next settings change gets a fresh evaluation after a settle delay.
        /// Only acts when the active device exposes advanced settings.
        /// </summary>
        public void RequestDslrImageQualityRecheck(string reason = "bilinmeyen")
        {
            // Does not touch the profile gate; only the escape slots and their counters re-arm.
            if (_active is not IDslrAdvancedSettings) return;

            System.Threading.Interlocked.Exchange(ref _rawEscapeAttempts, 0);
            System.Threading.Interlocked.Exchange(ref _bulbEscapeAttempts, 0);
            System.Threading.Interlocked.Exchange(ref _rawEscapeNotBeforeTicks,
                System.DateTime.UtcNow.AddMilliseconds(RawEscapeSettleMs).Ticks);
            System.Threading.Interlocked.Exchange(ref _rawEscapeHandledFor, null);
            System.Threading.Interlocked.Exchange(ref _bulbEscapeHandledFor, null);
        }

        /// <summary>
        /// Moves the camera off a RAW image quality and off a Bulb shutter
        /// speed. Each escape is applied at most once per camera selection;
        /// a failed attempt is retried after a cooldown, up to
        /// <see cref="RawEscapeMaxAttempts"/> attempts.
        /// </summary>
        private async Task TryEscapeRawImageQualityAsync(ICaptureDevice device)
        {
            // Returns early, leaving both slots unclaimed, when another evaluation is running, the
            // device lacks advanced settings or is no longer active, there is no id, both slots
            // are handled, the settle or cooldown window is still open, or a capture or reconnect
            // is in progress.
            if (System.Threading.Interlocked.CompareExchange(ref _escapeEvaluating, 1, 0) != 0) return;
            var claimedRaw = false;
            var claimedBulb = false;
            string? rawKey = null;
            string? bulbKey = null;
            try
            {
                var adv = device as IDslrAdvancedSettings;
                if (adv is null || !adv.HasAnyCapability) return;
                if (!ReferenceEquals(device, _active)) return;

                var uid = device.Id?.UniqueId;
                if (string.IsNullOrEmpty(uid)) return;

                var rawHandled = string.Equals(_rawEscapeHandledFor, uid, StringComparison.Ordinal);
                var bulbHandled = string.Equals(_bulbEscapeHandledFor, uid, StringComparison.Ordinal);
                if (rawHandled && bulbHandled) return;

                if (System.DateTime.UtcNow.Ticks < System.Threading.Interlocked.Read(ref _rawEscapeNotBeforeTicks))
                    return;

                if (IsCapturing || IsReconnecting) return;

                // Resolved independently; a session handles at most one of each.
                var rawEscape = rawHandled ? null : DslrImageQualityPolicy.Resolve(adv);
                var shutter = bulbHandled ? null : adv.ShutterSpeed;
                var shutterEscape = DslrShutterSpeedPolicy.Resolve(shutter);

                if (rawEscape is null && shutterEscape is null) return;

                // A slot is claimed by CompareExchange from null to the camera id. Once claimed, a
                // concurrent or later run cannot claim it again until it is reset.
                var overrides = new Dictionary<string, string>();
                if (rawEscape is not null)
                {
                    // Only the first reaction this session wins the RAW claim.
                    if (System.Threading.Interlocked.CompareExchange(ref _rawEscapeHandledFor, uid, null) == null)
                    {
                        claimedRaw = true;
                        rawKey = rawEscape.Key;
                        overrides[rawEscape.Key] = rawEscape.TargetValue;
                    }
                }
                if (shutterEscape is not null)
                {
                    if (System.Threading.Interlocked.CompareExchange(ref _bulbEscapeHandledFor, uid, null) == null)
                    {
                        claimedBulb = true;
                        bulbKey = shutterEscape.Key;
                        overrides[shutterEscape.Key] = shutterEscape.TargetValue;
                    }
                }

                // Nothing claimed means nothing is sent to the camera.
                if (overrides.Count == 0) return;

                DslrApplyResult escapeResult;
                try
                {
                    // The apply gets up to 30 s through WaitAsync. The continuation reads a fault
                    // that arrives after a timeout, so it is not left unobserved.
                    var applyTask = adv.ApplyChangesAsync(overrides, default, false);
                    _ = applyTask.ContinueWith(
                        t => _ = t.Exception,
                        System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
                    escapeResult = await applyTask.WaitAsync(System.TimeSpan.FromSeconds(EscapeApplyTimeoutSec));
                }
                catch (System.TimeoutException)
                {
                    // A timeout counts as one failed attempt for each slot this run claimed.
                    if (claimedRaw) ClearEscapeSlotOnFailure(ref _rawEscapeAttempts, ref _rawEscapeHandledFor, rawEscape!.Key, null, null);
                    if (claimedBulb) ClearEscapeSlotOnFailure(ref _bulbEscapeAttempts, ref _bulbEscapeHandledFor, shutterEscape!.Key, null, null);
                    return;
                }

                // A general error message fails every claimed slot, and without one only the keys
                // listed in Failed fail. On success both claims stay, so the escape does not run
                // again in this selection.
                if (!escapeResult.Success)
                {
                    var hasError = escapeResult.ErrorMessage != null;
                    var rawFailed = claimedRaw && (hasError || escapeResult.Failed.Contains(rawEscape!.Key));
                    var bulbFailed = claimedBulb && (hasError || escapeResult.Failed.Contains(shutterEscape!.Key));
                    if (rawFailed) ClearEscapeSlotOnFailure(ref _rawEscapeAttempts, ref _rawEscapeHandledFor, rawEscape!.Key, escapeResult.Failed, escapeResult.ErrorMessage);
                    if (bulbFailed) ClearEscapeSlotOnFailure(ref _bulbEscapeAttempts, ref _bulbEscapeHandledFor, shutterEscape!.Key, escapeResult.Failed, escapeResult.ErrorMessage);
                }
            }
            catch (System.Exception ex)
            {
                // An unexpected exception counts as a failed attempt for each claimed slot, using
                // the key saved at claim time.
                if (claimedRaw) ClearEscapeSlotOnFailure(ref _rawEscapeAttempts, ref _rawEscapeHandledFor, rawKey, null, ex.Message);
                if (claimedBulb) ClearEscapeSlotOnFailure(ref _bulbEscapeAttempts, ref _bulbEscapeHandledFor, bulbKey, null, ex.Message);
            }
            finally
            {
                System.Threading.Interlocked.Exchange(ref _escapeEvaluating, 0);
            }
        }

        /// <summary>
        /// Marks a camera whose Bulb shutter cannot be escaped, once per uid.
        /// Compiled only in DEBUG/DEVICELOG builds.
        /// </summary>
        [Conditional("DEBUG")]
        [Conditional("DEVICELOG")]
        private void LogUnfixableBulbOnce(DslrSettingDescriptor? shutter, string uniqueId, ICaptureDevice device)
        {
            if (!DslrShutterSpeedPolicy.IsBulbValue(shutter?.CurrentValue))
                return;
            Interlocked.CompareExchange(ref _bulbUnfixableLoggedFor, uniqueId, null);
        }

        /// <summary>
        /// Serialises the device's current settings to
        /// <c>SettingsSnapshotJson</c> and, once the profile gate has handled
        /// this camera and no mismatch is pending, to <c>LastUsedSettingsJson</c>.
        /// </summary>
        private void PersistDslrSettingsSnapshot(ICaptureDevice device)
        {
            // Writes nothing when the device has no advanced settings, no id or no stored record.
            // It calls Update once, and only when a field changed.
            if (device is not IDslrAdvancedSettings adv || !adv.HasAnyCapability)
                return;

            var json = System.Text.Json.JsonSerializer.Serialize(CameraSettingsDiff.Capture(adv), (System.Text.Json.JsonSerializerOptions?)null);
            var uid = device.Id?.UniqueId;
            if (string.IsNullOrEmpty(uid))
                return;

            var entity = _captureDeviceRepository.GetByUniqueId(uid);
            if (entity == null)
                return;

            var changed = false;
            if (entity.SettingsSnapshotJson != json)
            {
                entity.SettingsSnapshotJson = json;
                changed = true;
            }

            // LastUsedSettingsJson moves forward only after the gate has accepted this selection
            // and no mismatch is frozen. Otherwise settings that still differ from the stored
            // profile would overwrite the profile they are compared against.
            var gateHandled = string.Equals(_profileGateHandledFor, uid, StringComparison.Ordinal);
            var frozen = string.Equals(_profileFrozenFor, uid, StringComparison.Ordinal);
            if (gateHandled && !frozen && entity.LastUsedSettingsJson != json)
            {
                entity.LastUsedSettingsJson = json;
                entity.LastUsedAtUtc = DateTime.UtcNow;
                changed = true;
            }

            if (!changed)
                return;
            _captureDeviceRepository.Update(entity, false);
        }

        /// <summary>
        /// Compares the camera's current settings with the last-used profile
        /// once per selection. Without a stored profile the camera is accepted
        /// silently; on differences a <see cref="CameraSettingsMismatch"/> is
        /// raised through <see cref="CameraSettingsMismatchDetected"/>.
        /// </summary>
        private async Task TryEvaluateSettingsProfileGateAsync(ICaptureDevice device)
        {
            // Returns early when another evaluation is running, the device is not active or lacks
            // settings, there is no id, this camera is already handled, the settle window is open,
            // or a capture or reconnect is in progress.
            if (System.Threading.Interlocked.CompareExchange(ref _profileGateEvaluating, 1, 0) != 0)
                return;
            try
            {
                if (device is not IDslrAdvancedSettings adv || !adv.HasAnyCapability)
                    return;
                if (!ReferenceEquals(device, _active))
                    return;
                var uid = device.Id?.UniqueId;
                if (string.IsNullOrEmpty(uid))
                    return;
                if (string.Equals(_profileGateHandledFor, uid, StringComparison.Ordinal))
                    return;
                if (System.DateTime.UtcNow.Ticks < System.Threading.Interlocked.Read(ref _profileGateNotBeforeTicks))
                    return;
                if (IsCapturing || IsReconnecting)
                    return;

                var entity = _captureDeviceRepository.GetByUniqueId(uid);
                if (entity is null)
                    return;

                // A blank value or a serialised empty list ("[]") both mean no profile has been
                // stored.
                var isFirstSessionForModel = string.IsNullOrWhiteSpace(entity.LastUsedSettingsJson)
                                          || entity.LastUsedSettingsJson == "[]";

                // A camera that reports no settings yet is left unhandled, so a later settings
                // change evaluates it again.
                if (CameraSettingsDiff.Capture(adv).Count == 0)
                    return;

                if (isFirstSessionForModel)
                {
                    // No stored profile to diff → baseline silently, no prompt.
                    System.Threading.Interlocked.Exchange(ref _profileGateHandledFor, uid);
                    return;
                }

                var mismatches = CameraSettingsDiff.Compare(adv, entity.LastUsedSettingsJson!);
                // Finish this selection before any UI callback side effects.
                System.Threading.Interlocked.Exchange(ref _profileGateHandledFor, uid);
                if (mismatches.Count == 0)
                    return;

                // Freezing stops snapshots from overwriting LastUsedSettingsJson until the host
                // answers through ResolveSettingsMismatch.
                System.Threading.Interlocked.Exchange(ref _profileFrozenFor, uid);
                var mismatch = new CameraSettingsMismatch
                {
                    UniqueId = uid,
                    CameraName = device.Id?.Name ?? string.Empty,
                    SavedAtUtc = entity.LastUsedAtUtc,
                    Differences = mismatches,
                };
                // Setting the property raises the operator-attention flag before subscribers hear
                // about the mismatch.
                PendingSettingsMismatch = mismatch;
                CameraSettingsMismatchDetected?.Invoke(this, mismatch);
            }
            catch (System.Exception)
            {
                // Best effort: a diff/UI hiccup must never break the open flow.
                // Flag stays false so the next SettingsChanged wins its chance.
            }
            finally
            {
                System.Threading.Interlocked.Exchange(ref _profileGateEvaluating, 0);
            }
        }

        /// <summary>
        /// Host's answer to a <see cref="CameraSettingsMismatch"/>. Clears the
        /// pending mismatch and the profile freeze; when a restore was applied
        /// the escape gates are re-armed. The current settings of the matching
        /// active camera are persisted afterwards.
        /// </summary>
        public void ResolveSettingsMismatch(bool restoreApplied)
        {
            var mismatch = PendingSettingsMismatch;
            PendingSettingsMismatch = null;
            System.Threading.Interlocked.Exchange(ref _profileFrozenFor, null);
            // Restored settings go through the RAW/Bulb escape check again, after the usual 5 s
            // settle delay.
            if (restoreApplied)
            {
                System.Threading.Interlocked.Exchange(ref _rawEscapeHandledFor, null);
                System.Threading.Interlocked.Exchange(ref _bulbEscapeHandledFor, null);
                System.Threading.Interlocked.Exchange(ref _rawEscapeAttempts, 0);
                System.Threading.Interlocked.Exchange(ref _bulbEscapeAttempts, 0);
                System.Threading.Interlocked.Exchange(ref _rawEscapeNotBeforeTicks,
                    System.DateTime.UtcNow.AddMilliseconds(RawEscapeSettleMs).Ticks);
            }

            // With the freeze cleared and the gate handled for this camera, this write also moves
            // LastUsedSettingsJson to the settings the host accepted.
            if (_active is { Id: not null } dev && dev.Id?.UniqueId != null)
            {
                if (mismatch is null || dev.Id.UniqueId == mismatch.UniqueId)
                {
                    try { PersistDslrSettingsSnapshot(dev); } catch { }
                }
            }
        }

        protected void CheckResultMediaExist(MediaLocalEntity media, CaptureResultEntity entity)
        {
            // Completed results and results pointing at other media are left alone. Media that can
            // no longer be found completes the result as ImageNotfound.
            if (entity.ProcessStatus == CaptureResultStatus.Completed)
                return;
            if (entity.ResultMediaLocalId != media.LocalId)
                return;

            // The lookup uses the request's media type, or the media's own type when the result
            // has no request.
            var response = _fileTypeMapper.GetMediaProcessorService(entity.Request?.MediaType ?? media.MediaType).GetByLocalId(entity.ResultMediaLocalId);
            if (!response.Success)
            {
                CaptureResultRepository.MarkAsCompleted(entity, CaptureResultCode.ImageNotfound);
                return;
            }

            // Only media that is synced and has a cloud object completes the sync; otherwise the
            // result is left for a later call.
            var storedMedia = response.ResponseObject;
            if (storedMedia.CurrentSyncStatus == SyncStatus.Synced && storedMedia.IsCloudObjectExist)
                CaptureResultRepository.MarkAsImageSyncCompleted(entity, storedMedia.CloudId);
        }

        protected void MediaSyncCompleted(MediaLocalEntity media, CaptureResultEntity entity)
        {
            CheckResultMediaExist(media, entity);
        }

        protected void RaiseSelectedCameraChanged(CaptureDeviceInfo deviceInfo)
        {
            SelectedCameraChanged?.Invoke(this, deviceInfo);
        }

        /// <summary>
        /// If live view fails on a Webcam or DSLR, the device is dropped. An unavailable camera is
        /// then watched for, and any other failure switches to another added camera or
        /// DesktopEditing. The error is reported after the switch. Other device types, or no
        /// DesktopEditing entry to fall back on, rethrow the original exception.
        /// </summary>
        public async Task TryStartLiveViewWithFallbackAsync(CancellationToken ct = default)
        {
            if (_active == null)
                return;

            try
            {
                await _active.StartLiveViewAsync();
            }
            catch (Exception ex)
            {
                var deviceType = _active.Id?.DeviceType?.Value;
                if (!(deviceType == "Webcam" || deviceType == "DSLR"))
                    throw;

                // The error code comes from CameraUnavailableException, else CAMERA_IN_USE for an
                // in-use camera, else CAMERA_UNAVAILABLE.
                var camErrorCode = (ex as CameraUnavailableException)?.ErrorCode
                    ?? (ex is CameraInUseException ? "CAMERA_IN_USE" : "CAMERA_UNAVAILABLE");
                var failedId = _active.Id;
                var failedCamera = _active;
                _active = null;
                try
                {
                    failedCamera.Stop();
                }
                catch
                {
                }
                try
                {
                    await failedCamera.DisposeAsync();
                }
                catch
                {
                }

                if (ex is CameraUnavailableException)
                {
                    StartReconnectWatcher(failedId!.UniqueId);
                    RaiseCameraError(new InvalidOperationException(camErrorCode, ex));
                    return;
                }

                // Starts the fallback chain from the first other added camera found in the cached
                // list; that chain can itself end on DesktopEditing or a front camera.
                var otherIds = GetAddedCameraIds().Where(uid => uid != failedId!.UniqueId).ToList();
                CaptureDeviceInfo? next = null;
                foreach (var uid in otherIds)
                {
                    next = _cacheCameraList.FirstOrDefault(c => c.UniqueId == uid);
                    if (next != null)
                        break;
                }
                if (next != null && await TryOpenWithFallbackChainAsync(next, ct) != null)
                {
                    RaiseCameraError(new InvalidOperationException(camErrorCode, ex));
                    return;
                }

                var desktop = _cacheCameraList.FirstOrDefault(c => c.DeviceType?.Value == "DesktopEditing");
                if (desktop == null)
                    throw;
                await OpenAsync(desktop, ct);
                RaiseCameraError(new InvalidOperationException(camErrorCode, ex));
            }
        }

        protected void InvalidateCameraListCache()
        {
            _dtCameraListCached = DateTime.MinValue;
        }

        /// <summary>
        /// Each call replaces the source without cancelling or disposing the old one, so
        /// CancelCaptureAsync reaches only the latest one.
        /// </summary>
        protected CancellationTokenSource CreateRecordCts()
        {
            _ctsRecord = new CancellationTokenSource();
            return _ctsRecord;
        }

        /// <summary>
        /// After a failed escape attempt, re-opens the slot after a cooldown
        /// unless the attempt limit has been reached.
        /// </summary>
        private void ClearEscapeSlotOnFailure(ref int attempts, ref string? handledFor, string? key, List<string>? failed, string? error)
        {
            // Example: attempts going 0 to 1 and 1 to 2 reopen the slot after a 30 s cooldown
            // shared by both escapes. The third failure, 2 to 3, leaves the slot claimed until a
            // new open, a recheck or an applied restore resets it.
            if (Interlocked.Increment(ref attempts) < RawEscapeMaxAttempts)
            {
                Interlocked.Exchange(ref _rawEscapeNotBeforeTicks, DateTime.UtcNow.AddMilliseconds(RawEscapeRetryCooldownMs).Ticks);
                Interlocked.Exchange(ref handledFor, null);
            }
        }
    }
}
