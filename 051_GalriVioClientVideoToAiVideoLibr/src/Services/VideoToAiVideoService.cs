/*
 * Keeps the user's AI-video entities in sync with the server and owns four observable collections
 * for the UI. The constructor subscribes to login changes and repository updates, then builds
 * latest-wins coalescers so that bursts of refresh requests collapse into fewer handler runs.
 * Three of those coalescers sit behind request debouncers. On login it resets the seeding state,
 * starts background repair tasks and posts own and editor video fetches. The own-videos fetch
 * stages newer server versions locally, creates placeholders for unknown videos and, on its first
 * success after login, may start seeding defaults into a captured event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;
using GalriVio.Client.VideoToAiVideoLibrary.Models.ViewModels;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.VideoToAiVideoLibrary.Repositories;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Api;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;


namespace GalriVio.Client.VideoToAiVideoLibrary.Services
{
    public partial class VideoToAiVideoService : INotifyPropertyChanged
    {
        public const double MaxInputVideoDurationSeconds = 8.5;

        private readonly ImageProcessorLocalService _imageService;
        private readonly IVideoProcessorService _videoProcessorLocalService;
        private readonly IApiClientService _apiClientService;
        private readonly ILogger<VideoToAiVideoService> _logger;
        private readonly IUserDialogNotifier _userDialogNotifier;
        private readonly VideoToAiVideoRepository _videoToAiVideoRepository;
        private readonly VideoToAiVideoEventJunctionRepository _videoToAiVideoEventJunctionRepository;
        private readonly IUiDispatcher _uiDispatcher;
        private readonly IAuthReadOnly _auth;
        private readonly EventSyncPolicy _syncPolicy;
        /// <summary>
        /// Volatile because login handling and background handlers read and write it from different
        /// threads; logout sets it to null.
        /// </summary>
        private volatile EntityDbInfo? currentEventInfo = null;

        private readonly LatestWinsCoalescer<UpdateRequest> _updateCurrentVideoToAiVideosGalleryCoalescer;

        /// <summary>
        /// Each debounced gallery is fed through its debouncer, whose post callback wraps the id in
        /// an UpdateRequest for the matching coalescer.
        /// </summary>
        private readonly LatestWinsCoalescer<UpdateRequest> _updateAllLocalVideoToAiVideosCoalescer;
        private readonly RequestDebouncer _updateAllLocalVideoToAiVideosDebouncer;

        private readonly LatestWinsCoalescer<UpdateRequest> _updateFavoriteVideoToAiVideosCoalescer;
        private readonly RequestDebouncer _updateFavoriteVideoToAiVideosDebouncer;

        private readonly LatestWinsCoalescer<UpdateRequest> _updateDefaultVideoToAiVideosCoalescer;
        private readonly RequestDebouncer _updateDefaultVideoToAiVideosDebouncer;

        private readonly LatestWinsCoalescer<UpdateRequest> _getOwnAiVideosCoalescer;
        private readonly LatestWinsCoalescer<UpdateRequest> _getEditorAiVideosCoalescer;
        /// <summary>
        /// Reset to false on each login and set to true after a successful own-videos fetch, so the
        /// first success after a login can be told apart from later ones.
        /// </summary>
        private volatile bool _ownAiVideosSyncCompleted;
        // Event captured for seeding defaults once the first own-videos sync
        // after login has completed.
        private volatile int _seedEventLocalId;
        /// <summary>
        /// Cleared on login together with _seedEventLocalId so that a previous session's event is
        /// not carried over.
        /// </summary>
        private string? _seedEventCloudId;

        private readonly LatestWinsCoalescer<GetRequest> _getEventAiVideosCoalescer;

        private readonly LatestWinsCoalescer<OrderChangeRequest> _videoToAiVideosOfEventOrderChangeCoalescer;

        public int PendingActiveVideoCount { get; private set; }
        public int TotalActiveVideoCount { get; private set; }

        public VideoToAiVideoRepository VideoToAiVideoRepository => _videoToAiVideoRepository;
        public VideoToAiVideoEventJunctionRepository VideoToAiVideoEventJunctionRepository => _videoToAiVideoEventJunctionRepository;

        /// <summary>
        /// Strips the cloud identity from certain local entity.
        /// </summary>
        public void InvalidatePhantomCloudIdForRecreate(int localId)
        {
            // Does nothing when the id is unknown or the entity has no cloud id; otherwise it
            // drops the cloud id and active server metadata and marks the entity LocalOnly before
            // persisting.
            var local = _videoToAiVideoRepository.GetById(localId);
            if (local == null || string.IsNullOrEmpty(local.CloudId)) return;
            local.CloudId = null;
            local.ActiveServerVersion = 0;
            local.ActiveServerUpdatedAtUtc = default;
            local.CurrentSyncStatus = UserDataLibrary.Models.SyncStatus.LocalOnly;
            _videoToAiVideoRepository.Update(local);
        }

        public VideoToAiVideoResultService ResultService { get; }
        public VideoToAiVideoResultRepository VideoToAiVideoResultRepository => ResultService.ResultRepository;

        /// <summary>
        /// Static, so every instance shares it; it is set from the auth user id on login and
        /// cleared on logout.
        /// </summary>
        public static string? CurrentUserId { get; internal set; } = null;

        public ObservableCollection<VideoToAiVideoCurrentEventViewModel> VideoToAiVideosOfCurrentEvent { get; } = new();
        public ObservableCollection<VideoToAiVideoPopupViewModel> AllLocalVideoToAiVideos { get; } = new();
        public ObservableCollection<VideoToAiVideoPopupViewModel> DefaultVideoToAiVideos { get; } = new();
        public ObservableCollection<VideoToAiVideoPopupViewModel> FavoriteVideoToAiVideos { get; } = new();

        /// <summary>
        /// Dictionaries keyed by local entity id with a byte value, the usual way to hold a
        /// thread-safe set.
        /// </summary>
        private readonly ConcurrentDictionary<int, byte> updateCurrentVideoToAiVideoGalleryForceIds = new();
        private readonly ConcurrentDictionary<int, byte> updateAllLocalVideoToAiVideoGalleryForceIds = new();
        private readonly ConcurrentDictionary<int, byte> updateFavoritesVideoToAiVideoGalleryForceIds = new();

        /// <summary>
        /// A one-slot semaphore, so at most one holder at a time.
        /// </summary>
        private readonly SemaphoreSlim _seedLock = new(1, 1);
        private readonly HashSet<int> _seededLocalIds = new();

        protected readonly object _lockObject = new();

        private List<MediaBindRecord> mediaJunctionRecords = new List<MediaBindRecord>();
        private List<MediaBindRecord> mediaPushJunctionRecords = new List<MediaBindRecord>();

        public VideoToAiVideoService(ImageProcessorLocalService imageProcessorLocalService, IVideoProcessorService videoProcessorLocalService, IApiClientService apiClientService,
            ILogger<VideoToAiVideoService> logger, IUserDialogNotifier userDialogNotifier, VideoToAiVideoRepository videoToAiVideoRepository, VideoToAiVideoEventJunctionRepository videoToAiVideoEventJunctionRepository,
            VideoToAiVideoResultService videoToAiVideoResultService, IUiDispatcher uiDispatcher, IAuthReadOnly auth, EventSyncPolicy syncPolicy)
        {
            _syncPolicy = syncPolicy;
            _videoToAiVideoRepository = videoToAiVideoRepository;
            _videoToAiVideoEventJunctionRepository = videoToAiVideoEventJunctionRepository;
            ResultService = videoToAiVideoResultService;

            _imageService = imageProcessorLocalService;
            _videoProcessorLocalService = videoProcessorLocalService;

            _auth = auth;
            // Subscribed before the coalescers are assigned further down in this constructor.
            _auth.LoginStatusChanged += _auth_LoginStatusChanged;

            _apiClientService = apiClientService;
            _logger = logger;
            _userDialogNotifier = userDialogNotifier; // optional
            _uiDispatcher = uiDispatcher;

            _videoToAiVideoRepository.EntityUpdated += _videoToAiVideoRepository_EntityUpdated;

            // The empty onError callback ignores exceptions raised by the handler.
            _updateAllLocalVideoToAiVideosCoalescer = new LatestWinsCoalescer<UpdateRequest>(
                handler: ProcessUpdateAllLocalVideoToAiVideosGalleryAsync,
                onError: _ => { });
            // Built with a 1000 ms quiet window and a 10000 ms maximum wait; each request it
            // releases becomes a new UpdateRequest posted to the all-local coalescer.
            _updateAllLocalVideoToAiVideosDebouncer = new RequestDebouncer(
                post: id => _updateAllLocalVideoToAiVideosCoalescer.Post(new UpdateRequest(id)),
                quietMs: 1000,
                maxWaitMs: 10000);

            _videoToAiVideosOfEventOrderChangeCoalescer = new LatestWinsCoalescer<OrderChangeRequest>(
                handler: ProcessOrderChangeVideoToAiVideosGalleryAsync,
                onError: _ => { });

            _updateCurrentVideoToAiVideosGalleryCoalescer = new LatestWinsCoalescer<UpdateRequest>(
                handler: ProcessUpdateCurrentVideoToAiVideosGalleryAsync,
                onError: _ => { });
            _updateDefaultVideoToAiVideosCoalescer = new LatestWinsCoalescer<UpdateRequest>(
                handler: ProcessUpdateDefaultVideoToAiVideosGalleryAsync,
                onError: _ => { });
            _updateDefaultVideoToAiVideosDebouncer = new RequestDebouncer(
                post: id => _updateDefaultVideoToAiVideosCoalescer.Post(new UpdateRequest(id)),
                quietMs: 1000,
                maxWaitMs: 10000);
            _updateFavoriteVideoToAiVideosCoalescer = new LatestWinsCoalescer<UpdateRequest>(
                handler: ProcessUpdateFavoriteVideoToAiVideosGalleryAsync,
                onError: _ => { });
            _updateFavoriteVideoToAiVideosDebouncer = new RequestDebouncer(
                post: id => _updateFavoriteVideoToAiVideosCoalescer.Post(new UpdateRequest(id)),
                quietMs: 1000,
                maxWaitMs: 10000);

            // The own and editor fetch coalescers have no debouncer, so each Request call posts to
            // them directly.
            _getOwnAiVideosCoalescer = new LatestWinsCoalescer<UpdateRequest>(
                handler: ProcessGetOwnAiVideosGalleryAsync,
                onError: _ => { });

            _getEditorAiVideosCoalescer = new LatestWinsCoalescer<UpdateRequest>(
                handler: ProcessGetEditorAiVideosGalleryAsync,
                onError: _ => { });

            _getEventAiVideosCoalescer = new LatestWinsCoalescer<GetRequest>(
                handler: ProcessGetEventAiVideosGalleryAsync,
                onError: _ => { });
        }

        private void _auth_LoginStatusChanged(object? sender, bool e)
        {
            // True means the user has just logged in.
            if (e)
            {
                CurrentUserId = _auth.UserId;
                _ownAiVideosSyncCompleted = false;
                _seedEventLocalId = 0;
                _seedEventCloudId = null;

                // Best-effort repair on login, fire-and-forget on the thread pool.
                // Task.Run queues immediately, so an unhandled throw inside it would
                // surface as an unobserved exception; swallow it.
                _ = Task.Run(() => { try { ClearDuplicatedCloudIds(); ClearDuplicatedDefaultIds(); } catch { } });
                // Unlike the repair task, this task has no try/catch of its own.
                _ = Task.Run(() => MigrateCoverAspectRatios());
                // Both fetches are posted only after the seeding flags above are reset, so the
                // next own-videos success counts as the first one after this login.
                RequestGetOwnAiVideos();
                RequestGetEditorAiVideos();
            }
            else
            {
                CurrentUserId = null;
                currentEventInfo = null;

                // The collection is cleared through the UI dispatcher rather than on the thread
                // that raised the event.
                _uiDispatcher.InvokeAsync(() => { VideoToAiVideosOfCurrentEvent.Clear(); });
            }
        }

        public void RequestGetOwnAiVideos()
        {
            // The handler never reads its request argument, so -1 only fills the required id.
            _getOwnAiVideosCoalescer.Post(new UpdateRequest(-1));
        }


        private async Task ProcessGetOwnAiVideosGalleryAsync(UpdateRequest r, CancellationToken token)
        {
            // Without a logged-in user the fetch is skipped, and the first-completion flag keeps
            // its value.
            if (string.IsNullOrEmpty(_auth.UserId))
                return;

            // Every local entity is sent with its cloud id and active server version, including
            // entities whose cloud id is null.
            var getRequest = new GetOwnVideoToAiVideoRequest
            {
                ExceptIds = _videoToAiVideoRepository.GetAll()
                            .Select(x => new EntityVersionCheckModel { CloudId = x.CloudId, VersionNumber = x.ActiveServerVersion })
                            .ToList()
            };

            var getResponse = await _apiClientService.SendPostRequest<GetOwnVideoToAiVideoRequest, GetOwnVideoToAiVideoResponse>("videotoaivideo/getownaivideos", getRequest);
            // A failed call returns before the completion flag is set, so seeding waits for a
            // later successful run.
            if (!getResponse.Success)
                return;

            // Sorting descending on IsDefault puts default videos first, and OrderByDescending is
            // stable. For example, [A not default, B default, C not default] is handled as B, A,
            // C.
            foreach (var videoFromServer in (getResponse.AiVideos ?? new List<VideoToAiVideoDtoModel>()).OrderByDescending(x => x != null && x.IsDefault))
            {
                var localEntityResponse = _videoToAiVideoRepository.GetByCloudId(videoFromServer.CloudId);
                if (localEntityResponse.Success)
                {
                    var localEntity = localEntityResponse.ResponseObject;

                    // A deletion on either side is applied only when the sync policy allows it
                    // now; otherwise the entity is left as is for a later run.
                    if (localEntity.Deleted || videoFromServer.IsDeleted)
                    {
                        if (_syncPolicy.ShouldReconcileNow())
                            await DeleteAsync(localEntity);
                    }
                    else
                    {
                        // The server version is already staged locally. For example, with staging
                        // version 5 and server version 5, the entity is skipped.
                        if (localEntity.StagingServerVersion != null &&
                            localEntity.StagingServerVersion == videoFromServer.VersionNumber)
                            continue;

                        // Stages only on a version change. For example, with active version 3 and
                        // server version 5 (and no matching staged version), the server copy is
                        // staged and saved; with active 5 and server 5, nothing happens.
                        if (localEntity.ActiveServerVersion != videoFromServer.VersionNumber)
                        {
                            localEntity.UpdateStagingParameters(videoFromServer, videoFromServer.VersionNumber, videoFromServer.UpdatedAtUtc);
                            _videoToAiVideoRepository.Update(localEntity);
                        }
                    }
                }
                else
                {
                    // A server video with no local match becomes a new entity that holds the
                    // staged server data, the cloud id and the owner.
                    var localEntity = new VideoToAiVideoLocalEntity();
                    localEntity.UpdateStagingParameters(videoFromServer, videoFromServer.VersionNumber, videoFromServer.UpdatedAtUtc);
                    localEntity.CloudId = videoFromServer.CloudId;
                    localEntity.OwnerUserId = videoFromServer.UserId;

                    // Marked NotReadyToUse, since this new entity holds only staged server data.
                    localEntity.NotReadyToUse = true;
                    _videoToAiVideoRepository.Upsert(localEntity);
                }
            }

            // The current-event fetch is requested only when the server returned at least one
            // video and the sync policy allows reconciling now.
            if (getResponse.AiVideos != null && getResponse.AiVideos.Count > 0 && _syncPolicy.ShouldReconcileNow())
                RequestGetCurrentEventAiVideos();

            // Trigger seeding only when the FIRST get-owned-aivideos
            // completes after login — i.e. the local AiVideo set is now
            // authoritative.
            bool firstCompletion = !_ownAiVideosSyncCompleted;
            _ownAiVideosSyncCompleted = true;
            // Seeding runs once per login, and only if an event was captured since login. It runs
            // on the thread pool so that this handler does not wait for it.
            if (firstCompletion && _seedEventLocalId != 0)
            {
                _ = Task.Run(() => SeedDefaultsToNewEventAsync());
            }
        }

        public void RequestGetEditorAiVideos()
        {
            // Like the own fetch, it posts a placeholder id of -1, and repeated calls are
            // coalesced.
            _getEditorAiVideosCoalescer.Post(new UpdateRequest(-1));
        }
    }
}
