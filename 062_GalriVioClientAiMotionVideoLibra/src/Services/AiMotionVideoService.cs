/*
 * Keeps the local store of AI motion videos in step with the server and exposes them to the UI as
 * observable collections for the current event, all local motions, defaults and favorites. Refresh
 * and fetch requests are posted to coalescers, some behind refresh gates, and each coalescer runs
 * its matching Process...Async method. A login change resets the per-user sync state and starts
 * the own-motion and editor-motion fetches, while a logout clears the current event. The
 * own-motion sync stages newer server versions on existing entities, inserts unknown motions and
 * deletes removed ones when the sync policy allows. It then refreshes the current event's motions
 * and, after the first sync, seeds defaults into a waiting event.
 */
using GalriVio.AiMotionVideoLibrary.Core.Models.Api;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.AiMotionVideoLibrary.Models.ViewModels;
using GalriVio.Client.AiMotionVideoLibrary.Repositories;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.UserDataLibrary.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;

namespace GalriVio.Client.AiMotionVideoLibrary.Services;

public partial class AiMotionVideoService : INotifyPropertyChanged
{
    // Services
    private readonly ImageProcessorLocalService _imageService;
    private readonly IVideoProcessorService _videoProcessorLocalService;
    private readonly IApiClientService _apiClientService;
    private readonly ILogger<AiMotionVideoService> _logger;
    private readonly IUserDialogNotifier _userDialogNotifier;
    private readonly IUiDispatcher _uiDispatcher;
    private readonly IAuthReadOnly _auth;

    // Repositories
    private readonly AiMotionVideoRepository _aiAiMotionVideoRepository;
    private readonly AiMotionVideoEventJunctionRepository _aiAiMotionVideoEventJunctionRepository;

    // Sync policy
    private readonly EventSyncPolicy _syncPolicy;

    /// <summary>
    /// Set to null on logout. Volatile so that a write on one thread is seen by code running on
    /// other threads.
    /// </summary>
    private volatile EntityDbInfo? currentEventInfo;

    // Gallery coalescers
    private readonly LatestWinsCoalescer<UpdateRequest> _updateCurrentAiMotionVideosGalleryCoalescer;
    private readonly LatestWinsCoalescer<UpdateRequest> _updateAllLocalAiMotionVideosCoalescer;
    private readonly GalleryRefreshGate _updateAllLocalAiMotionVideosDebouncer;
    private readonly LatestWinsCoalescer<UpdateRequest> _updateFavoriteAiMotionVideosCoalescer;
    private readonly GalleryRefreshGate _updateFavoriteAiMotionVideosDebouncer;
    private readonly LatestWinsCoalescer<UpdateRequest> _updateDefaultAiMotionVideosCoalescer;
    private readonly GalleryRefreshGate _updateDefaultAiMotionVideosDebouncer;
    private readonly LatestWinsCoalescer<UpdateRequest> _getOwnMotionsCoalescer;
    private readonly LatestWinsCoalescer<UpdateRequest> _getEditorMotionsCoalescer;

    /// <summary>
    /// Reset to false on each login and set by the own-motion sync, which runs on a different path
    /// from the login handler, hence volatile.
    /// </summary>
    private volatile bool _ownMotionsSyncCompleted;
    /// <summary>
    /// A nonzero value means an event is waiting for default motions to be seeded once the first
    /// own-motion sync finishes. Reset to 0 on login.
    /// </summary>
    private volatile int _seedEventLocalId;
    private string? _seedEventCloudId;

    private readonly LatestWinsCoalescer<GetRequest> _getEventMotionsCoalescer;
    private readonly LatestWinsCoalescer<OrderChangeRequest> _aiMotionVideosOfEventOrderChangeCoalescer;

    public int PendingActiveMotionCount { get; private set; }
    public int TotalActiveMotionCount { get; private set; }

    public AiMotionVideoRepository AiMotionVideoRepository => _aiAiMotionVideoRepository;

    public AiMotionVideoEventJunctionRepository AiMotionVideoEventJunctionRepository => _aiAiMotionVideoEventJunctionRepository;

    /// <summary>
    /// Clears the cloud id and the active server version of a local motion and marks it for a cloud update.
    /// The entry is not marked for deletion; all other fields are preserved.
    /// </summary>
    public void InvalidatePhantomCloudIdForRecreate(int localId)
    {
        // Does nothing for an unknown id or for a motion that never had a cloud id.
        var entity = _aiAiMotionVideoRepository.GetById(localId);
        if (entity == null || string.IsNullOrEmpty(entity.CloudId))
            return;

        entity.CloudId = null;
        // Resetting the active version as well as the cloud id means the entry no longer matches
        // any server version in later version comparisons.
        entity.ActiveServerVersion = 0;
        entity.ActiveServerUpdatedAtUtc = default;
        entity.CurrentSyncStatus = SyncStatus.LocalOnly;

        _aiAiMotionVideoRepository.Update(entity, true);
    }

    public AiMotionVideoResultService ResultService { get; }

    public AiMotionVideoResultRepository AiMotionVideoResultRepository => ResultService.ResultRepository;

    /// <summary>
    /// Static, so every instance shares it. It is set from the auth service on login and cleared on
    /// logout.
    /// </summary>
    public static string? CurrentUserId { get; internal set; }

    public ObservableCollection<AiMotionVideoCurrentEventViewModel> AiMotionVideosOfCurrentEvent { get; } = new ObservableCollection<AiMotionVideoCurrentEventViewModel>();
    public ObservableCollection<AiMotionVideoPopupViewModel> AllLocalAiMotionVideos { get; } = new ObservableCollection<AiMotionVideoPopupViewModel>();
    public ObservableCollection<AiMotionVideoPopupViewModel> DefaultAiMotionVideos { get; } = new ObservableCollection<AiMotionVideoPopupViewModel>();
    public ObservableCollection<AiMotionVideoPopupViewModel> FavoriteAiMotionVideos { get; } = new ObservableCollection<AiMotionVideoPopupViewModel>();

    private readonly ConcurrentDictionary<int, byte> updateCurrentAiMotionVideoGalleryForceIds = new ConcurrentDictionary<int, byte>();
    private readonly ConcurrentDictionary<int, byte> updateAllLocalAiMotionVideoGalleryForceIds = new ConcurrentDictionary<int, byte>();
    private readonly ConcurrentDictionary<int, byte> updateFavoritesAiMotionVideoGalleryForceIds = new ConcurrentDictionary<int, byte>();

    private readonly SemaphoreSlim _seedLock = new SemaphoreSlim(1, 1);
    private readonly HashSet<int> _seededLocalIds = new HashSet<int>();

    protected readonly object _lockObject = new object();

    private List<MediaBindRecord> mediaJunctionRecords = new List<MediaBindRecord>();
    private List<MediaBindRecord> mediaPushJunctionRecords = new List<MediaBindRecord>();

    public AiMotionVideoService(ImageProcessorLocalService imageProcessorLocalService,
        IVideoProcessorService videoProcessorLocalService, IApiClientService apiClientService,
        ILogger<AiMotionVideoService> logger, IUserDialogNotifier userDialogNotifier,
        AiMotionVideoRepository aiAiMotionVideoRepository, AiMotionVideoEventJunctionRepository aiAiMotionVideoEventJunctionRepository,
        AiMotionVideoResultService aiMotionVideoResultService, IUiDispatcher uiDispatcher, IAuthReadOnly auth,
        EventSyncPolicy syncPolicy)
    {
        _syncPolicy = syncPolicy;
        _aiAiMotionVideoRepository = aiAiMotionVideoRepository;
        _aiAiMotionVideoEventJunctionRepository = aiAiMotionVideoEventJunctionRepository;
        ResultService = aiMotionVideoResultService;
        _imageService = imageProcessorLocalService;
        _videoProcessorLocalService = videoProcessorLocalService;
        _auth = auth;
        // Subscribes for the lifetime of the service, so this instance reacts to every login and
        // logout.
        _auth.LoginStatusChanged += _auth_LoginStatusChanged;
        _apiClientService = apiClientService;
        _logger = logger;
        _userDialogNotifier = userDialogNotifier;
        _aiAiMotionVideoRepository = aiAiMotionVideoRepository;
        _uiDispatcher = uiDispatcher;
        _aiAiMotionVideoRepository.EntityUpdated += _aiAiMotionVideoRepository_EntityUpdated;

        // Initialize async coalescers
        _updateAllLocalAiMotionVideosCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateAllLocalAiMotionVideosGalleryAsync, _ => { });
        // Each gate forwards its refresh to the matching coalescer by posting an UpdateRequest
        // with the id it receives, so gated and direct refreshes share one processing method.
        _updateAllLocalAiMotionVideosDebouncer = new GalleryRefreshGate("AllLocalMotions",
            id => _updateAllLocalAiMotionVideosCoalescer.Post(new UpdateRequest(id)), 1000, 10000);
        _aiMotionVideosOfEventOrderChangeCoalescer = new LatestWinsCoalescer<OrderChangeRequest>(ProcessOrderChangeAiMotionVideosGalleryAsync, _ => { });
        _updateCurrentAiMotionVideosGalleryCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateCurrentAiMotionVideosGalleryAsync, _ => { });
        _updateDefaultAiMotionVideosCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateDefaultAiMotionsGalleryAsync, _ => { });
        _updateDefaultAiMotionVideosDebouncer = new GalleryRefreshGate("DefaultMotions",
            id => _updateDefaultAiMotionVideosCoalescer.Post(new UpdateRequest(id)), 1000, 10000);
        _updateFavoriteAiMotionVideosCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateFavoriteAiMotionsGalleryAsync, _ => { });
        _updateFavoriteAiMotionVideosDebouncer = new GalleryRefreshGate("FavoriteMotions",
            id => _updateFavoriteAiMotionVideosCoalescer.Post(new UpdateRequest(id)), 1000, 10000);
        _getOwnMotionsCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessGetOwnAiMotionsGalleryAsync, _ => { });
        _getEditorMotionsCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessGetEditorAiMotionsGalleryAsync, _ => { });
        _getEventMotionsCoalescer = new LatestWinsCoalescer<GetRequest>(ProcessGetEventAiMotionsGalleryAsync, _ => { });
    }


    private void _auth_LoginStatusChanged(object? sender, bool e)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();

        if (e)
        {
            // Per-user sync state is reset before the fetches below are posted, so the first sync
            // for this user can still trigger default seeding.
            CurrentUserId = _auth.UserId;
            _ownMotionsSyncCompleted = false;
            _seedEventLocalId = 0;
            _seedEventCloudId = null;

            // The duplicate clean-up runs off the caller's thread, and any exception it throws is
            // swallowed so it cannot break the login flow.
            _ = Task.Run(() =>
            {
                try { ClearDuplicatedCloudIds(); ClearDuplicatedDefaultIds(); } catch { }
            });
            _ = Task.Run(() => MigrateCoverAspectRatios());

            // Both fetches only post to coalescers and return at once. The actual network work
            // runs in the Process...Async handlers.
            RequestGetOwnMotions();
            RequestGetEditorMotions();
        }
        else
        {
            CurrentUserId = null;
            currentEventInfo = null;

            // The collection is cleared through the UI dispatcher because ObservableCollection
            // changes must reach bound views on the UI thread.
            _uiDispatcher.InvokeAsync(() =>
            {
                AiMotionVideosOfCurrentEvent.Clear();
            });

        }


    }
    public void RequestGetOwnMotions()
    {
        // Posts to the own-motions coalescer, which runs ProcessGetOwnAiMotionsGalleryAsync.
        _getOwnMotionsCoalescer.Post(new UpdateRequest(-1));
    }

    private async Task ProcessGetOwnAiMotionsGalleryAsync(UpdateRequest r, CancellationToken token)
    {
        // The fetch is skipped while no user is signed in. It checks the auth service directly,
        // not the static CurrentUserId.
        if (string.IsNullOrEmpty(_auth.UserId))
            return;

        // --- Build exclude list ---
        var excludeIds = _aiAiMotionVideoRepository.GetAll()
            .Select(x => new GalriVio.UserDataLibrary.Core.Models.EntityVersionCheckModel
            {
                CloudId = x.CloudId,
                VersionNumber = x.ActiveServerVersion
            }).ToList();

        // Every local motion, including entries without a cloud id, is sent as a pair of cloud id
        // and active server version in ExceptIds.
        var request = new GetOwnAiMotionRequest { ExceptIds = excludeIds };

        var getResponse = await _apiClientService.SendPostRequest<GetOwnAiMotionRequest, GetOwnAiMotionResponse>(
            "aimotionvideo/getownmotions", request, 60, null);

        // A failed request returns before the first-sync flag is set. A later successful fetch can
        // therefore still seed defaults.
        if (!getResponse.Success)
            return;

        // --- Upsert each motion, defaults first ---
        var orderedMotions = getResponse.Motions.OrderByDescending(x => x?.IsDefault == true).ToList();
        // OrderByDescending on a bool puts true first and keeps the server order within each
        // group. For example, [A(not default), B(default), C(not default)] becomes [B, A, C].
        foreach (var motion in orderedMotions)
        {
            // Check if we already have this motion in local storage
            var existingResponse = _aiAiMotionVideoRepository.GetByCloudId(motion.CloudId);
            // A match by cloud id updates the existing entity. Any other result creates a new one.
            if (existingResponse.Success)
            {
                var existingEntity = existingResponse.ResponseObject;

                // Deleted locally or on the server: remove it when reconciling is allowed.
                if (existingEntity.Deleted || motion.IsDeleted)
                {
                    // With either side deleted, the motion is never staged. It is removed now only
                    // if the policy permits, and otherwise left for a later sync.
                    if (_syncPolicy.ShouldReconcileNow(null))
                        await DeleteAsync(existingEntity);
                    continue;
                }

                // Skip when the staged version already matches the server version
                if (existingEntity.StagingServerVersion == motion.VersionNumber)
                    continue;

                // Stage the newer server version
                if (existingEntity.ActiveServerVersion != motion.VersionNumber)
                {
                    // For example, active 3, staged 3 and server 4 stages version 4. Active 4,
                    // staged 3 and server 4 changes nothing, because the active copy is already
                    // current.
                    existingEntity.UpdateStagingParameters(motion, motion.VersionNumber, motion.UpdatedAtUtc);
                    _ = _aiAiMotionVideoRepository.Update(existingEntity, true);
                }
            }
            else
            {
                // New motion from the server
                var localMotionEntity = new AiMotionVideoLocalEntity();

                // New entries receive only staged parameters and stay flagged NotReadyToUse, so
                // they are not treated as usable until something later clears that flag.
                localMotionEntity.UpdateStagingParameters(motion, motion.VersionNumber, motion.UpdatedAtUtc);
                localMotionEntity.CloudId = motion.CloudId;
                localMotionEntity.OwnerUserId = motion.UserId;
                localMotionEntity.NotReadyToUse = true;

                _aiAiMotionVideoRepository.Upsert(localMotionEntity);
            }
        }

        // Refresh the current event's motions when reconciling is allowed.
        if (getResponse.Motions != null && getResponse.Motions.Count > 0
                && _syncPolicy.ShouldReconcileNow(null))
        {
            // Runs only when the server returned at least one motion and the policy allows
            // reconciling now.
            RequestGetCurrentEventMotions();
        }

        // After the first sync, seed the defaults into the event that is waiting for them.
        bool firstSync = !_ownMotionsSyncCompleted;
        // Only the first successful sync after a login sees firstSync as true, because the login
        // handler is the only code shown that resets the flag.
        _ownMotionsSyncCompleted = true;

        if (firstSync && _seedEventLocalId != 0)
        {
            // Seeding runs on a background task so this handler finishes without waiting for it.
            _ = Task.Run(() => SeedDefaultsToNewEventAsync());
        }
    }

    public void RequestGetEditorMotions()
    {
        // Posts to the editor-motions coalescer, which runs ProcessGetEditorAiMotionsGalleryAsync.
        _getEditorMotionsCoalescer.Post(new UpdateRequest(-1));
    }
}
