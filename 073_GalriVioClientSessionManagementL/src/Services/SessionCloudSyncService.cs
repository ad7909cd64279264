/*
 * Keeps local session results in step with the cloud as a specialisation of the generic
 * version-controlled sync service. It supplies the create, update and get API calls and their
 * result-code mapping, and clears the cloud link and re-queues an entity when an update finds it
 * gone. A session's creation is held back until its event is in the cloud, and sessions with a
 * missing event cloud id are backfilled through the ReferenceBinder or the event list. A throttled
 * poll of the current event's sessions deletes locally what the server reports as deleted. The
 * same poll re-queues local edits that are newer than the server, stages newer server data for
 * pull, and inserts pull placeholders for unknown sessions. The constructor registers with the
 * binder before InitializeEntitySync, and login init backfills before starting the binder.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Helpers;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.SessionManagementLibrary.Core.Models.Api;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GalriVio.Client.SessionManagementLibrary.Data.Services
{
    public class SessionCloudSyncService : BaseVersionControlCloudSyncService<
        SessionResultEntity,
        SessionResultDtoModel,
        SessionResultCode>,
        GalriVio.Client.UserDataLibrary.Services.IReferenceOwner
    {
        private readonly SessionRepository _repository;
        private readonly EventManagementService _eventManagement;
        private readonly ISessionSyncHost _syncHost;
        private readonly ReferenceBinder _referenceBinder;

        /// <summary>
        /// Ties the base class's generic conflict, not-found and unauthorized outcomes to this
        /// domain's result codes.
        /// </summary>
        protected override CloudSyncableRepository<SessionResultEntity> EntityRepository => _repository;

        protected override SessionResultCode ConflictResultCode => SessionResultCode.Conflict;
        protected override SessionResultCode NotFoundResultCode => SessionResultCode.SessionNotFound;
        protected override SessionResultCode UnauthorizedResultCode => SessionResultCode.Unauthorized;

        /// <summary>
        /// The referenceBinder is optional: when null, no owner is registered, nothing is started,
        /// and Lookup scans the event list instead.
        /// </summary>
        public SessionCloudSyncService(
            SessionRepository repository,
            EventManagementService eventManagement,
            ISessionSyncHost syncHost,
            ILogger<SessionCloudSyncService> logger,
            IApiClientService apiClientService,
            IAuthReadOnly authService,
            ReferenceBinder referenceBinder = null,
            TimeSpan? cpuSleepTime = null)
            : base(logger, apiClientService, authService)
        {
            _repository = repository;
            _eventManagement = eventManagement;
            _syncHost = syncHost;
            _referenceBinder = referenceBinder;

            _referenceBinder?.RegisterOwner(this);

            InitializeEntitySync();

        }

        /// <summary>
        /// Starts at MinValue so the first CheckForEventUpdatesAsync call is never throttled.
        /// </summary>
        private DateTime lastUpdateCheck = DateTime.MinValue;

        // ---- API cagrilari ----

        protected override async Task<CloudCreateResult<SessionResultDtoModel>> SendCreateRequestAsync(SessionResultEntity entity)
        {
            // Create posts the full DTO and returns the server's DTO, so the base class can adopt
            // the server-assigned identity and version. The result code is passed on by name
            // rather than as the enum.
            var response = await ApiClientService
                .SendPostRequest<ProcessSessionResultRequest, ProcessSessionResultResponse>(
                    "/session/createsession",
                    new ProcessSessionResultRequest
                    {
                        Session = entity.GetDtoModel()
                    },
                    60);

            return new CloudCreateResult<SessionResultDtoModel>
            {
                Success = response.Success,
                StatusCode = response.StatusCode,
                ResultCodeName = response.ResultCode.ToString(),
                Message = response.Message,
                DtoModel = response.Session
            };
        }

        /// <summary>
        /// Sends ActiveServerVersion as the expected version so the server can detect a concurrent
        /// change. A null conflicts list counts as 0 conflicts.
        /// </summary>
        protected override async Task<CloudUpdateResult<SessionResultDtoModel, SessionResultCode>> SendUpdateRequestAsync(SessionResultEntity entity)
        {
            SessionResultDtoModel dto = entity.GetDtoModel();

            var response = await ApiClientService
                .SendPostRequest<ProcessSessionResultRequest, ProcessSessionResultResponse>(
                    "/session/updatesession",
                    new ProcessSessionResultRequest
                    {
                        Session = dto,
                        ExpectedServerVersion = entity.ActiveServerVersion,
                        Changes = SyncChangeSetBuilder.AllKnownFields(dto, entity.ActiveServerVersion)
                    },
                    15);

            return new CloudUpdateResult<SessionResultDtoModel, SessionResultCode>
            {
                Success = response.Success,
                StatusCode = response.StatusCode,
                ResultCode = response.ResultCode,
                Message = response.Message,
                ServerVersion = response.ServerVersion,
                ServerUpdatedAtUtc = response.ServerUpdatedAtUtc,
                DtoModel = response.Session,
                ConflictCount = response.Conflicts?.Count ?? 0
            };
        }

        /// <summary>
        /// Sends the cloud id and the locally known version, and returns whatever DTO the server
        /// sends back.
        /// </summary>
        protected override async Task<CloudGetResult<SessionResultDtoModel, SessionResultCode>> SendGetRequestAsync(SessionResultEntity entity)
        {
            var response = await ApiClientService
                .SendPostRequest<GetSessionResultRequest, GetSessionResultResponse>(
                    "/session/getsession",
                    new GetSessionResultRequest
                    {
                        CurrentServerVersion = entity.ActiveServerVersion,
                        CloudId = entity.CloudId
                    },
                    60);

            return new CloudGetResult<SessionResultDtoModel, SessionResultCode>
            {
                Success = response.Success,
                StatusCode = response.StatusCode,
                ResultCode = response.ResultCode,
                Message = response.Message,
                DtoModel = response.Session
            };
        }

        /// <summary>
        /// Removes only the local row; no API call is made here.
        /// </summary>
        protected override Task DeleteEntityAsync(SessionResultEntity entity)
        {
            _repository.Delete(entity);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The server no longer knows this session, so the cloud link is dropped and the entity
        /// becomes LocalOnly. Re-queuing it lets the next sync pass create it again instead of
        /// retrying a dead update.
        /// </summary>
        protected override Task OnUpdateNotFound(SessionResultEntity entity)
        {
            entity.CloudId = null;
            entity.CurrentSyncStatus = SyncStatus.LocalOnly;
            _repository.Update(entity, true);
            MainQueue.Enqueue(entity.LocalId);
            return Task.CompletedTask;
        }

        // Pull stratejisi: aktif oturum SessionSyncHost'un tek akisinda indirilir
        protected override Task PullEntityMediaAsync(SessionResultEntity entity)
            => _syncHost.RunPullMediasAsync(entity, highPriority: false);

        // Oturum, gondermeye deger: etkinlik henuz senkronize olmadiysa (su an yerelde var,
        // bulut hazirligi surecinde) orphan insert olusturmaya calismayacagiz.
        protected override bool IsReadyToCreate(SessionResultEntity entity)
        {
            // Existing event cloud id means ready. No live local event means send it without an
            // event. An event already in the cloud means copy its CloudId onto the session and
            // persist before sending. Otherwise wait.
            if (entity.IsEventCloudIdExist)
                return true;

            try
            {
                var evList = _eventManagement.GetEventsList() ?? new();
                EventLocalEntity evt = evList.FirstOrDefault(e => e != null && !e.Deleted && e.LocalId == entity.EventLocalId);

                if (evt == null)
                {
                    System.Diagnostics.Trace.WriteLine(
                        $"[SESSIONWAIT] localId={entity.LocalId} eventLocalId={entity.EventLocalId} etkinlik yerelde yok -> etkinliksiz gonderiliyor");
                    return true;
                }

                if (evt.IsCloudObjectExist)
                {
                    entity.EventCloudId = evt.CloudId;
                    _repository.Update(entity);
                    return true;
                }

                // Returning false here leaves the session unsent until a later pass sees its event
                // in the cloud.
                System.Diagnostics.Trace.WriteLine(
                    $"[SESSIONWAIT] localId={entity.LocalId} eventLocalId={evt.LocalId} etkinlik bulutta degil (status={evt.CurrentSyncStatus}) -> oturum bekliyor");
                return false;
            }
            catch (Exception ex)
            {
                // Any failure while checking lets the session through, so an error cannot block
                // its creation indefinitely.
                System.Diagnostics.Trace.WriteLine($"[SESSIONWAIT] localId={entity.LocalId} kontrol HATA {ex.GetType().Name} -> gonderiliyor");
                return true;
            }
        }

        protected override async Task OnLoginInitAsync()
        {
            // Base login init runs first, then sessions left without an event cloud id are
            // backfilled, and only then is the binder started.
            await base.OnLoginInitAsync();

            // Login ilk acilista da, onceden bos kalmis EventCloudId yetimlerini toparla
            ResolvePendingReferences();

            _referenceBinder?.Start();
        }

        // IReferenceOwner
        string GalriVio.Client.UserDataLibrary.Services.IReferenceOwner.Name => "Session";
        /// <summary>
        /// Returns how many sessions got an event cloud id. With three orphans whose events are
        /// Ready, Waiting and Missing, resolved=1 and waiting=1, and the method returns 1. Missing
        /// targets are counted in neither. An empty scan returns 0 before the trace line, and an
        /// exception still returns the count reached so far.
        /// </summary>
        public int ResolvePendingReferences()
        {
            int resolved = 0, waiting = 0;
            int scanned = 0;
            try
            {
                List<SessionResultEntity> orphans = _repository.GetListWithMissingEventCloudId();
                scanned = orphans?.Count ?? 0;
                if (scanned == 0)
                    return 0;

                foreach (SessionResultEntity session in orphans)
                {
                    // Entries that were already filled are skipped, so re-running the scan does
                    // not rewrite them.
                    if (session == null || session.IsEventCloudIdExist)
                        continue;

                    GalriVio.Client.UserDataLibrary.Services.ReferenceTargetInfo info = Lookup(session.EventLocalId);
                    // A Ready state alone is not enough: an empty CloudId leaves the session
                    // untouched for a later scan.
                    if (info.State == GalriVio.Client.UserDataLibrary.Services.ReferenceTargetState.Ready
                        && !string.IsNullOrEmpty(info.CloudId))
                    {
                        session.EventCloudId = info.CloudId;
                        _repository.Update(session, false);
                        resolved++;
                    }
                    else if (info.State == GalriVio.Client.UserDataLibrary.Services.ReferenceTargetState.Waiting)
                    {
                        waiting++;
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"[EVTBACKFILL] {GetType().Name} HATA: {ex.GetType().Name}: {ex.Message}");
            }

            System.Diagnostics.Trace.WriteLine($"[EVTBACKFILL] tarama bitti - bosEventCloudId={scanned} dolduruldu={resolved} beklemede={waiting}");
            return resolved;
        }

        /// <summary>
        /// Prefers the binder's answer for the "Event" kind. The fallback treats a deleted event
        /// like a missing one, and a live event without a cloud object as Waiting.
        /// </summary>
        private GalriVio.Client.UserDataLibrary.Services.ReferenceTargetInfo Lookup(int eventLocalId)
        {
            if (_referenceBinder != null)
                return _referenceBinder.Lookup("Event", eventLocalId);

            EventLocalEntity evt = (_eventManagement.GetEventsList() ?? new())
                .FirstOrDefault(e => e != null && !e.Deleted && e.LocalId == eventLocalId);
            if (evt == null)
                return GalriVio.Client.UserDataLibrary.Services.ReferenceTargetInfo.Missing;
            return evt.IsCloudObjectExist
                ? new GalriVio.Client.UserDataLibrary.Services.ReferenceTargetInfo(
                    GalriVio.Client.UserDataLibrary.Services.ReferenceTargetState.Ready, evt.CloudId)
                : GalriVio.Client.UserDataLibrary.Services.ReferenceTargetInfo.Waiting;
        }
        /// <summary>
        /// Polls the server for the current event's sessions, applies server-side deletions, then
        /// reconciles each reported session against the local copy.
        /// </summary>
        protected override async Task CheckForEventUpdatesAsync()
        {
            // Calls within 15 seconds of the last one return at once, so a call made 10 seconds
            // after the previous one does nothing.
            if (lastUpdateCheck > DateTime.UtcNow.AddSeconds(-15))
                return;

            // Stamped before the request, so a check that returns early or fails still counts
            // toward the 15-second window.
            lastUpdateCheck = DateTime.UtcNow;

            EntityDbInfo currentEvent = _syncHost?.CurrentEventInfo;
            if (currentEvent == null)
                return;

            // The host keeps the event as it was when it became current; a new event gets its
            // CloudId later, so a missing one is looked up as the sessions' own event references are.
            if (string.IsNullOrWhiteSpace(currentEvent.CloudId))
                currentEvent = currentEvent with { CloudId = Lookup(currentEvent.LocalId).CloudId };

            if (string.IsNullOrWhiteSpace(currentEvent.CloudId))
                return;
            // Sends the cloud id and version of each local session of this event that already
            // exists in the cloud.
            var sessions = _repository.GetListByEventLocalId(currentEvent.LocalId).Where(x => x.IsCloudObjectExist).Select(x => new EntityVersionCheckModel
            {
                CloudId = x.CloudId,
                VersionNumber = x.ActiveServerVersion
            }).ToList();
            // Senkronize edilen session CloudId’leri ve sürümleri gönderiliyor
            GetEventSessionsRequest request = new()
            {
                EventCloudId = currentEvent.CloudId,
                ExceptIds = sessions
            };
            var response = await ApiClientService.SendPostRequest<GetEventSessionsRequest, GetEventSessionsResponse>(
                "/session/geteventsessions", request, 60
            );

            // The await may outlast an event switch or deletion. Results are discarded unless the
            // polled event still exists and is still current, so sessions are not attached to the
            // wrong event.
            if (!IsEventExistAndActive(currentEvent.LocalId))
            {
                return;
            }

            if (!response.Success) return;

            // TOMBSTONE: başka cihaz(lar)dan silinen oturumlar — yereldekini sil
            if (response.DeletedSessionCloudIds != null && response.DeletedSessionCloudIds.Count > 0)
            {
                int removedCount = 0;
                // Blank ids, ids not found locally, and sessions already marked LocalDeleted are
                // passed over. Only rows that are actually removed are counted.
                foreach (string deletedId in response.DeletedSessionCloudIds)
                {
                    if (string.IsNullOrWhiteSpace(deletedId))
                        continue;

                    var del = _repository.GetByCloudId(deletedId);
                    if (!del.Success || del.ResponseObject == null)
                        continue;

                    // Kasıtlı silme/iptal işlemi devam ediyorsa (InCloudDeleting) dokunma
                    if (del.ResponseObject.CurrentSyncStatus == SyncStatus.LocalDeleted)
                        continue;

                    var removeResult = _repository.Delete(del.ResponseObject);
                    if (removeResult.Success)
                        removedCount++;
                }

                System.Diagnostics.Trace.WriteLine(
                    $"[SESSIONSYNC] TOMBSTONE ← sunucu {response.DeletedSessionCloudIds.Count} silinmiş oturum bildirdi, {removedCount} tanesi yerelden silindi");

                // The gallery is asked to refresh with -1 only when at least one local session was
                // removed.
                if (removedCount > 0)
                    _syncHost.RequestUpdateGalleryList(-1);
            }

            foreach (var session in response.Sessions ?? new())
            {
                if (session == null)
                    continue;

                var sessionDb = _repository.GetByCloudId(session.CloudId);
                bool updateAvailable = false;
                if (sessionDb.Success)
                {
                    // A session already pulling is left alone so a second pull is not staged over
                    // the first.
                    if (sessionDb.ResponseObject.CurrentSyncStatus == SyncStatus.PullSyncing) continue;
                    else
                    if (!sessionDb.ResponseObject.NotReadyToUse &&
                        (session.VersionNumber != sessionDb.ResponseObject.ActiveServerVersion
                        || session.VersionNumber == 0
                        || sessionDb.ResponseObject.ActiveServerVersion == 0))
                    {
                        // An update is needed when the versions differ or either side is 0. Remote
                        // 5 with local 4 flags it, while 5 and 5 does not. Sessions still
                        // NotReadyToUse are never flagged.
                        updateAvailable = true;
                    }
                }

                if (updateAvailable)
                {
                    // A local edit newer than the server's timestamp wins. The session adopts the
                    // server version as its base, is marked LocalChanged and is queued to push.
                    if (sessionDb.ResponseObject.LocalModifiedAtUtc.ToUniversalTime() >
                        session.UpdatedAtUtc.ToUniversalTime())
                    {
                        sessionDb.ResponseObject.ActiveServerVersion = session.VersionNumber;
                        sessionDb.ResponseObject.CurrentSyncStatus = SyncStatus.LocalChanged;
                        _repository.Update(sessionDb.ResponseObject);
                        MainQueue.Enqueue(sessionDb.ResponseObject.LocalId);
                        ForceSyncNow();
                    }
                    else
                    {
                        // Otherwise the server data is staged and the session is marked
                        // PullSyncing, so the sync pass pulls it in.
                        sessionDb.ResponseObject.UpdateStagingParameters(session, session.VersionNumber, session.UpdatedAtUtc.ToUniversalTime());
                        sessionDb.ResponseObject.CurrentSyncStatus = SyncStatus.PullSyncing;
                        _repository.Update(sessionDb.ResponseObject);
                        ForceSyncNow();
                    }
                    continue;
                }

                // A cloud id with no local row becomes a placeholder that is NotReadyToUse. It has
                // ActiveServerVersion -1 and the server data staged, and is set to PullSyncing so
                // the pull fills it in. A matched session with no update needed falls through
                // untouched.
                if (!sessionDb.Success)
                {
                    SessionResultEntity newSession = new()
                    {
                        CloudId = session.CloudId,
                        EventCloudId = currentEvent.CloudId,

                        StagingSettings = session,
                        StagingServerUpdatedAtUtc = session.UpdatedAtUtc.ToUniversalTime(),
                        StagingServerVersion = session.VersionNumber,

                        ActiveServerVersion = -1,
                        ActiveServerUpdatedAtUtc = DateTime.MinValue,

                        CurrentSyncStatus = SyncStatus.PullSyncing,
                        NotReadyToUse = true,
                        EventLocalId = currentEvent.LocalId
                    };

                    _repository.Insert(newSession);
                    // The gallery is told the new session's local id so the placeholder can appear
                    // before its pull completes.
                    _syncHost.RequestUpdateGalleryList(newSession.LocalId);
                    ForceSyncNow();
                    continue;
                }
            }
        }

        /// <summary>
        /// True only when the event row exists and is also the event management's current event.
        /// </summary>
        private bool IsEventExistAndActive(int localId)
        {
            var evt = _eventManagement.Repository.GetById(localId);
            if (evt == null)
            {
                return false;
            }
            if (_eventManagement.CurrentEvent?.LocalId != localId)
            {
                return false;
            }
            return true;
        }
    }
}
