/*
 * Builds the session manager and keeps stored session records in step with their local and cloud
 * media. The constructor wires in the services and subscribes to capture sync, white-label, login
 * and current-event changes. It also registers the image and video repositories and this instance
 * with an optional reference binder. On login, several background passes repair stored sessions:
 * they fix aspect ratios, fill in missing media cloud ids, normalize transformer results, and
 * resume or close unfinished sessions. On logout, all in-memory session state is dropped. Sessions
 * whose media still lack a cloud id go into _pendingMediaSessionIds, which
 * ResolvePendingReferences revisits and prunes; every access to that set locks the set itself.
 */
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CaptureLibrary.Repositories;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.PrintLibrary.Models;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Models.ViewModels;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Repositories;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.WhiteLabelingLibrary.Models.Entities;
using GalriVio.Client.WhiteLabelingLibrary.Services;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.SessionManagementLibrary.Services
{
    public partial class SessionManagerService : IReferenceOwner, INotifyPropertyChanged, ISessionSyncHost, ISessionJobBoard, ITemplateSelectionSession, IPaymentSession
    {
        /// <summary>
        /// Gallery of session results for the current event. The logout path clears it through the
        /// UI dispatcher rather than on the calling thread.
        /// </summary>
        public ObservableCollection<SessionResultViewModel> SessionResultsGalleryOfEvent { get; } = new();

        /// <summary>
        /// Processors for the sessions in memory. Logout clears each processor's ProcessResults and
        /// then empties this list.
        /// </summary>
        private List<SessionProcessor> sessionProcessors = new List<SessionProcessor>();

        protected readonly object _lockObject = new object();

        private readonly List<int> updateGalleryForceIds = new();

        // Henüz tüm çizimleri bekleyen (medyası buluta çıkmamış) session.LocalId'leri.
        private readonly HashSet<int> _pendingMediaSessionIds = new();
        private readonly object _mediaJunctionLock = new object();

        private List<FileBindRecord> mediaJunctionRecords = new List<FileBindRecord>();

        private readonly object _templateResolveLock = new object();
        private readonly HashSet<string> _templateResolveTracking = new HashSet<string>();

        /// <summary>
        /// referenceBinder is optional. When it is null, nothing is registered and the binder never
        /// calls back into this instance.
        /// </summary>
        public SessionManagerService(
            IUserDialogNotifier userNotifier,
            ILocalizationService localization,
            SessionRepository sessionRepository, ICaptureService captureService, ISettingsService settingService, TemplateService templateService, CaptureResultRepository captureResultRepository, ImageProcessorLocalService imageService, IVideoProcessorService videoService, EventManagementService eventManagement, IUiDispatcher uiDispatcher, IServiceProvider serviceProvider, WhiteLabelService whiteLabel, PrinterServiceBase printerService, IAuthReadOnly auth,
            ReferenceBinder referenceBinder = null)
        {

            if(referenceBinder != null)
            {
                // Registers image and video repositories as reference targets, then this instance
                // as an owner known by the name "SessionResultMedia".
                referenceBinder.RegisterTarget<ImageLocalEntity>(MediaReferenceTargetImage, imageService.Repository);
                referenceBinder.RegisterTarget<VideoLocalEntity>(MediaReferenceTargetVideo, videoService.Repository);
                referenceBinder.RegisterOwner(this);
            }

            // Any session change also raises the template selection state event, so template
            // selection listeners refresh with the session.
            SessionChanged += (_, _) =>
            {
                _templateSelectionStateChanged?.Invoke(this, EventArgs.Empty);
            };

            this._printerService = printerService;
            this._sessionRepository = sessionRepository;
            this._auth = auth;
            this._captureService = captureService;
            this._captureService.CaptureResultSynced += CaptureResultSyncedCloud;

            this._settingsService = settingService;
            // Resolves every registered ISessionMediaTransformer once. The list is not refreshed
            // later.
            this._transformers = serviceProvider.GetServices<ISessionMediaTransformer>().ToList();
            this._templateService = templateService;
            this._captureResultRepository = captureResultRepository;
            this._localization = localization;
            this._imageService = imageService;
            this._videoService = videoService;
            this._userNotifier = userNotifier;
            this._eventManagement = eventManagement;
            this._uiDispatcher = uiDispatcher;

            this._whiteLabel = whiteLabel;
            // Subscribes first, then applies the current white label through the same handler. The
            // initial state then matches what a later change would produce.
            this._whiteLabel.WhiteLabelChanged += _whiteLabel_WhiteLabelChanged;
            try
            {
                 
                var whiteLabelResult = _whiteLabel.GetCurrent();
                // The handler runs only when the lookup succeeds and ActiveSettings is present.
                // Any exception is swallowed, so construction finishes without white-label
                // settings.
                if (whiteLabelResult?.Success == true)
                {
                    if (whiteLabelResult.ResponseObject?.ActiveSettings != null)
                    {
                        _whiteLabel_WhiteLabelChanged(this, whiteLabelResult.ResponseObject.GetDtoModel());
                    }
                }
            }
            catch 
            {
                // ignored
            }

            this._auth.LoginStatusChanged += Auth_LoginStatusChanged;
            _serviceProvider = serviceProvider;

            // Latest-wins coalescing means a burst of gallery update requests collapses into
            // processing the most recent one. The second argument is a no-op.
            _updateGalleryCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateGalleryAsync, _ => { });
            _eventManagement.CurrentEventChanged += OnCurrentEventChanged;
        }

        public void NotifyCameraDisconnected()
        {
            // Uses the capture service's own disconnect message key, or "CameraErrorDisconnected"
            // when the service or key is null.
            var messageKey = _captureService?.DisconnectMessageKey ?? "CameraErrorDisconnected";
            Func<Task> closeSession = () => _uiDispatcher.InvokeAsync(() => ClearSession(true));

            // Fire-and-forget: the error dialog is shown on the UI dispatcher. The same
            // closeSession delegate fills two callback positions, with null between them, so
            // either one clears the session via ClearSession(true) on the UI thread.
            _ = _uiDispatcher.InvokeAsync(() =>
                _userNotifier.ShowDialogMessageAsync(
                    UserDialogNotifierType.Error,
                    messageKey,
                    "CameraError",
                    "OK",
                    closeSession,
                    null,
                    closeSession));
        }

        private void Auth_LoginStatusChanged(object sender, bool isLoggedIn)
        {
            // On login, four independent background tasks start, with no ordering between them
            // except inside the last one.
            if (isLoggedIn)
            {
                Task.Run(() => { MigrateAspectRatios();   });
                // Clears the pending set before the repair task is queued, so ids that
                // RepairMissingResultMediaCloudIds marks in this login are not wiped afterwards.
                lock (_pendingMediaSessionIds) { _pendingMediaSessionIds.Clear(); }
                Task.Run(() =>
                {
                    RepairMissingResultMediaCloudIds();
                });
                Task.Run(() =>
                {
                    NormalizeTransformerResults();
                });
                Task.Run(async () =>
                {
                    // CloseAbandonedSessions runs only after resuming has finished.
                    await ResumeUnfinishedSessionsAsync();
                    CloseAbandonedSessions();
                });
            }

            // On logout, resets the share URL to its default, forgets the current session,
            // processor and event info, and empties the processor list.
            if (!isLoggedIn)
            {
                SessionShareUrl.Current = "https://v3.photoshare.example/";

                _sessionLocalId = null;
                foreach (var sessionProcessor in sessionProcessors)
                {
                    // Clears each processor's results before the list itself is cleared, since
                    // afterwards they can no longer be reached from here.
                    sessionProcessor.ProcessResults?.Clear();
                }
                _currentSessionProcessor = null;
                currentEventInfo = null;
                sessionProcessors.Clear();

                // UI thread'inde — koleksiyonu temizlemek ObservableCollection'ın
                // CollectionChanged'ine abone XAML sütunları UI elemanı yaratır;
                // bunu oluşturucu thread'inde yapmak STA dışı (MTA) COM init'e yol açıyordu.
                _ = _uiDispatcher.InvokeAsync(() => SessionResultsGalleryOfEvent.Clear());
            }

        }

        /// <summary>
        /// One-time normalizer: writes TransformerResults for sessions that need
        /// normalization. Idempotent.
        /// </summary>
        public void NormalizeTransformerResults()
        {
            try
            {
                // Loads every non-null session, including deleted ones, unlike the two repair
                // passes that follow.
                var all = _sessionRepository.GetAll().Where(x => x != null).ToList();
                int checkedCount = 0, normalized = 0;
                foreach (var session in all)
                {
                    checkedCount++;
                    var t = session.TransformerResults;
                    // The session is persisted before it is marked normalized. If Update throws,
                    // the catch ends the pass, and this session and the ones after it stay
                    // unmarked for a later run.
                    if (session.NeedsTransformerResultsNormalization)
                    {
                        _sessionRepository.Update(session, true);
                        session.MarkTransformerResultsNormalized();
                        normalized++;
                    }
                }
                // Reports how many sessions were examined and how many were rewritten.
                Trace.WriteLine($"[SESSIONMIGRATE] DONE total={checkedCount} normalized={normalized}");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[SESSIONMIGRATE] ERROR: {ex}");
            }
        }

        /// <summary>
        /// Corrects stored aspect ratios on result media of non-deleted sessions, using the
        /// dimensions of the local image or video entity.
        /// </summary>
        public void MigrateAspectRatios()
        {
            try
            {
                var all = _sessionRepository.GetAll()
                    .Where(x => x != null && !x.Deleted)
                    .ToList();
                _ = all.Count;
                int checkedCount = 0, fixedCount = 0, fixedSessions = 0;
                foreach (var session in all)
                {
                    if (session.ResultMedias == null || session.ResultMedias.Count == 0)
                        continue;
                    bool changed = false;
                    foreach (var media in session.ResultMedias)
                    {
                        double stored = media.AspectRatio;
                        // Only ratios that are zero or negative, or within 0.001 of 1.33, are
                        // candidates. Any other stored value is trusted and left alone.
                        if (stored <= 0 || Math.Abs(stored - 1.33) < 0.001)
                        {
                            checkedCount++;
                            // Media without a positive LocalId has no local entity to consult.
                            if (media.LocalId <= 0)
                                continue;
                            double actual = 0;
                            if (media.MediaType == MediaType.Video)
                            {
                                var entity = _videoService.Repository.GetById(media.LocalId);
                                // An entity missing or lacking positive width and height leaves
                                // actual at 0, which the check below treats as "no better value".
                                if (entity != null && entity.Width > 0 && entity.Height > 0)
                                    actual = entity.AspectRatio;
                            }
                            else
                            {
                                var entity = _imageService.Repository.GetById(media.LocalId);
                                if (entity != null && entity.Width > 0 && entity.Height > 0)
                                    actual = entity.AspectRatio;
                            }
                            // Example: stored 1.33 and entity ratio 1.78 means media is updated to
                            // 1.78. An entity ratio of 1.3305 differs by less than 0.001, so it is
                            // skipped.
                            if (actual <= 0 || Math.Abs(actual - stored) < 0.001)
                                continue;
                            media.AspectRatio = actual;
                            changed = true;
                            fixedCount++;
                        }
                    }
                    // The session is written at most once, and only if at least one media value
                    // changed.
                    if (changed)
                    {
                        _sessionRepository.Update(session, true);
                        fixedSessions++;
                    }
                }
              
            }
            catch (Exception)
            {
               
            }
        }

        /// <summary>
        /// Fills empty CloudId values on the loading preview and on result media from the matching
        /// local entity, for non-deleted sessions. Any exception silently ends the pass, keeping
        /// updates already saved.
        /// </summary>
        public void RepairMissingResultMediaCloudIds()
        {
            try
            {
                var sessions = _sessionRepository.GetAll()
                    .Where(x => x != null && !x.Deleted)
                    .ToList();
                int checkedCount = 0, fixedCount = 0, unresolved = 0, updatedSessions = 0;
                foreach (var session in sessions)
                {
                    bool changed = false;
                    if (session.LoadingPreviewImageLocalId > 0 && string.IsNullOrEmpty(session.LoadingPreviewImageCloudId))
                    {
                        var img = _imageService.Repository.GetById(session.LoadingPreviewImageLocalId);
                        if (img != null)
                        {
                            checkedCount++;
                            // Copies the entity's cloud id when present. When it is absent and
                            // IsCloudObjectExist is false, the session is queued as pending. A
                            // missing entity is neither fixed nor queued.
                            if (!string.IsNullOrEmpty(img.CloudId))
                            { session.LoadingPreviewImageCloudId = img.CloudId; changed = true; fixedCount++; }
                            else if (!img.IsCloudObjectExist) { MarkPendingMediaSession(session.LocalId); unresolved++; }
                        }
                    }
                    // Sessions without result media still save a preview fix before moving on.
                    if (session.ResultMedias == null || session.ResultMedias.Count == 0)
                    {
                        if (changed) { _sessionRepository.Update(session, false); updatedSessions++; }
                        continue;
                    }
                    foreach (var media in session.ResultMedias)
                    {
                        // Media that already has a cloud id or has no positive LocalId is skipped
                        // and not counted.
                        if (!string.IsNullOrEmpty(media.CloudId)) continue;
                        if (media.LocalId <= 0) continue;
                        checkedCount++;
                        if (media.MediaType == MediaType.Video)
                        {
                            var v = _videoService.Repository.GetById(media.LocalId);
                            if (v != null)
                            {
                                if (!string.IsNullOrEmpty(v.CloudId)) { media.CloudId = v.CloudId; changed = true; fixedCount++; }
                                else if (!v.IsCloudObjectExist) { MarkPendingMediaSession(session.LocalId); unresolved++; }
                            }
                        }
                        else
                        {
                            var img = _imageService.Repository.GetById(media.LocalId);
                            if (img != null)
                            {
                                if (!string.IsNullOrEmpty(img.CloudId)) { media.CloudId = img.CloudId; changed = true; fixedCount++; }
                                else if (!img.IsCloudObjectExist) { MarkPendingMediaSession(session.LocalId); unresolved++; }
                            }
                        }
                    }
                    // Persists with the second Update argument false, as ResolvePendingReferences
                    // does, while the normalization and aspect ratio passes pass true.
                    if (changed) { _sessionRepository.Update(session, false); updatedSessions++; }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Locks the set itself. The login handler and ResolvePendingReferences use the same lock.
        /// </summary>
        private void MarkPendingMediaSession(int sessionLocalId)
        {
            lock (_pendingMediaSessionIds) { _pendingMediaSessionIds.Add(sessionLocalId); }
        }

        /// <summary>
        /// Name under which the reference binder identifies this owner.
        /// </summary>
        string IReferenceOwner.Name => "SessionResultMedia";

        /// <summary>
        /// Called as the binder's owner hook, and returns how many references were resolved on this
        /// call. Works from a snapshot, so the lock is not held during repository calls. Ids added
        /// meanwhile are handled on the next call.
        /// </summary>
        public int ResolvePendingReferences()
        {
            int[] pending;
            lock (_pendingMediaSessionIds) { pending = _pendingMediaSessionIds.ToArray(); }
            if (pending.Length == 0) return 0;
            int resolved = 0;
            foreach (var id in pending)
            {
                var session = _sessionRepository.GetById(id);
                // A missing or deleted session can never be resolved, so it leaves the pending
                // set.
                if (session == null || session.Deleted)
                {
                    lock (_pendingMediaSessionIds) { _pendingMediaSessionIds.Remove(id); }
                    continue;
                }
                // changed here means "still waiting". It is set only when a live local entity
                // exists but has no cloud id yet, and it keeps the session pending.
                bool changed = false;

                if (session.LoadingPreviewImageLocalId > 0 && string.IsNullOrEmpty(session.LoadingPreviewImageCloudId))
                {
                    var img = _imageService.Repository.GetById(session.LoadingPreviewImageLocalId);
                    // The preview is fixed and saved directly here, while result media go through
                    // the drawn-media completion handlers below.
                    if (img != null && !string.IsNullOrEmpty(img.CloudId))
                    {
                        session.LoadingPreviewImageCloudId = img.CloudId;
                        _sessionRepository.Update(session, false);
                        resolved++;
                    }
                    else if (img != null && !img.Deleted) changed = true;
                }
                // Iterates over a copy, so a change to ResultMedias during the loop does not break
                // enumeration. A null list behaves as empty.
                foreach (var media in session.ResultMedias?.ToList() ?? new List<SessionResultMediaInfo>())
                {
                    if (!string.IsNullOrEmpty(media.CloudId)) continue;
                    if (media.LocalId <= 0) continue;
                    if (media.MediaType == MediaType.Video)
                    {
                        var v = _videoService.Repository.GetById(media.LocalId);
                        if (v != null && !v.Deleted)
                        {
                            // A missing or deleted video does not set changed, so it cannot keep
                            // the session pending by itself.
                            if (!string.IsNullOrEmpty(v.CloudId)) { OnDrawnVideoSyncCompleted(session, v, true); resolved++; }
                            else changed = true;
                        }
                    }
                    else
                    {
                        var img = _imageService.Repository.GetById(media.LocalId);
                        if (img != null && !img.Deleted)
                        {
                            if (!string.IsNullOrEmpty(img.CloudId)) { OnDrawnImageSyncCompleted(session, img, true); resolved++; }
                            else changed = true;
                        }
                    }
                }
                // Example: a session whose preview resolves while one video still has no cloud id
                // adds 1 to resolved and stays pending.
                if (!changed) { lock (_pendingMediaSessionIds) { _pendingMediaSessionIds.Remove(id); } }
            }
            // Logs only when at least one reference was repaired.
            if (resolved > 0)
                Trace.WriteLine($"[MEDIAIDREPAIR] binder taramasi: {resolved} medya onarildi, bekleyen oturum {_pendingMediaSessionIds.Count}");
            return resolved;
        }
    }
}
