/*
 * Keeps the client's local store of AI effects consistent with login state, server-side image
 * deletions and cloud links, and feeds the observable gallery collections the UI binds to. Gallery
 * refreshes are not run inline. A per-gallery GalleryRefreshGate wraps an id in an UpdateRequest
 * and posts it to a LatestWinsCoalescer, whose processing method does the work. On login, the
 * static CurrentUserId is set first. A background task then repairs local data (duplicate cloud
 * ids, foreign favorites, cover links and ratios, user-owned defaults) and afterwards asks for the
 * user's own and editor effects. Image deletions and cloud-id invalidation edit effect rows
 * directly through the repository.
 */
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.AiEffectLibrary.Models.ViewModels;
using GalriVio.Client.AiEffectLibrary.Repositories;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace GalriVio.Client.AiEffectLibrary.Services
{
    /// <summary>
    /// Service responsible for managing AI effect entities locally.
    /// Handles CRUD and synchronization operations with the local repository.
    /// </summary>
    public partial class AiEffectService : INotifyPropertyChanged
    {
        /// <summary>
        /// These pending and total counts, and the Loaded flags below, can be read by callers but
        /// set only from within this class.
        /// </summary>
        public int PendingActiveEffectCount { get; private set; } = 0;
        public int ActiveEffectTotalCount { get; private set; } = 0;

        public int PendingEditorEffectCount { get; private set; } = 0;
        public int EditorEffectTotalCount { get; private set; } = 0;

        public int PendingMyEffectCount { get; private set; } = 0;
        public int MyEffectTotalCount { get; private set; } = 0;

        public int PendingDefaultEffectCount { get; private set; } = 0;
        public int DefaultEffectTotalCount { get; private set; } = 0;
        public bool EditorEffectsLoaded { get; private set; } = false;
        public bool MyEffectsLoaded { get; private set; } = false;
        public bool DefaultEffectsLoaded { get; private set; } = false;

        /// <summary>
        /// There is one coalescer per gallery or fetch operation. Each wraps the processing method
        /// given in the constructor, with an empty second callback; the GalleryRefreshGate fields
        /// each post into the coalescer of the same gallery.
        /// </summary>
        private readonly LatestWinsCoalescer<UpdateRequest> _updateCurrentEffectsGalleryCoalescer;
        private readonly LatestWinsCoalescer<UpdateRequest> _updateMyEffectsCoalescer;
        private readonly GalleryRefreshGate _updateMyEffectsDebouncer;
        private readonly LatestWinsCoalescer<UpdateRequest> _updatePublicEffectsCoalescer;
        private readonly GalleryRefreshGate _updatePublicEffectsDebouncer;
        private readonly LatestWinsCoalescer<UpdateRequest> _updateEditorEffectsCoalescer;
        private readonly GalleryRefreshGate _updateEditorEffectsDebouncer;
        private readonly LatestWinsCoalescer<UpdateRequest> _updateFavoriteEffectsCoalescer;
        private readonly GalleryRefreshGate _updateFavoriteEffectsDebouncer;
        private readonly LatestWinsCoalescer<OrderChangeRequest> _effectsOfEventOrderChangeCoalescer;
        private readonly LatestWinsCoalescer<UpdateRequest> _updateDefaultEffectsCoalescer;
        private readonly GalleryRefreshGate _updateDefaultEffectsDebouncer;
        private readonly LatestWinsCoalescer<UpdateRequest> _getOwnEffectsCoalescer;
        private readonly LatestWinsCoalescer<UpdateRequest> _getEditorEffectsCoalescer;
        private readonly LatestWinsCoalescer<UpdateRequest> _increasePublicRequestCountCoalescer;
        private readonly LatestWinsCoalescer<GetRequest> _getEventEffectsCoalescer;

        private readonly ConcurrentDictionary<int, byte> updateCurrentEffectGalleryForceIds = new ConcurrentDictionary<int, byte>();
        private readonly ConcurrentDictionary<int, byte> updateAllLocalEffectGalleryForceIds = new ConcurrentDictionary<int, byte>();
        private readonly ConcurrentDictionary<int, byte> updatePublicEffectGalleryForceIds = new ConcurrentDictionary<int, byte>();
        private readonly ConcurrentDictionary<int, byte> updateEditorEffectGalleryForceIds = new ConcurrentDictionary<int, byte>();
        private readonly ConcurrentDictionary<int, byte> updateFavoriteEffectGalleryForceIds = new ConcurrentDictionary<int, byte>();

        private readonly ImageProcessorLocalService _imageProcessorLocalService;
        protected readonly object _lockObject = new object();
        private readonly IApiClientService _apiClientService;
        private readonly ILogger<AiEffectService> _logger;
        private readonly IUserDialogNotifier _userDialogNotifier;
        private readonly AiEffectRepository _aiEffectRepository;
        private readonly AiEffectResultRepository _aiEffectResultRepository;
        private readonly IUiDispatcher _uiDispatcher;
        /// <summary>
        /// This is a second image service reference. Image lookups by local or cloud id go through
        /// it, while the permanent-deletion event subscription uses _imageProcessorLocalService.
        /// </summary>
        readonly ImageProcessorLocalService _imageService;
        private readonly AiEffectEventJunctionRepository _aiEffectEventJunctionRepository;
        private readonly IAuthReadOnly _auth;
        private readonly EventSyncPolicy _syncPolicy;

        /// <summary>
        /// This is the event whose effects RequestGetCurrentEventEffects fetches; while it is null,
        /// that request is dropped.
        /// </summary>
        private volatile EntityDbInfo currentEventInfo = null;
        /// <summary>
        /// Both seed event identifiers are reset to empty values whenever a user logs in.
        /// </summary>
        private volatile int _seedEventLocalId;
        private string _seedEventCloudId;

        public AiEffectRepository AiEffectRepository
        {
            get { return _aiEffectRepository; }
        }

        public AiEffectResultRepository AiEffectResultRepository
        {
            get { return _aiEffectResultRepository; }
        }

        public AiEffectEventJunctionRepository AiEffectEventJunctionRepository
        {
            get { return _aiEffectEventJunctionRepository; }
        }

        /// <summary>
        /// Detaches a local effect from its cloud record so it counts as local-only again,
        /// resetting cloud id, server version and server update time. It does nothing if the id is
        /// unknown or the effect has no cloud id, so repeated calls change nothing after the first.
        /// </summary>
        public void InvalidatePhantomCloudIdForRecreate(int localId)
        {
            var local = _aiEffectRepository.GetById(localId);
            if (local is null || string.IsNullOrEmpty(local.CloudId)) return;
            local.CloudId = null;
            local.ActiveServerVersion = 0;
            local.ActiveServerUpdatedAtUtc = default;
            local.CurrentSyncStatus = UserDataLibrary.Models.SyncStatus.LocalOnly;
            _aiEffectRepository.Update(local, true);
        }

        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Being static, it is shared by every instance; it is set from the auth service on login
        /// and compared against effect owners in CleanupNonOwnedFavorites.
        /// </summary>
        public static string CurrentUserId { get; internal set; }

        /// <summary>
        /// Removes every reference to a server-deleted image from the effects that hold it. An
        /// empty id returns at once.
        /// </summary>
        public void OnImageRemoteDeleted(string imageCloudId)
        {
            if (string.IsNullOrEmpty(imageCloudId)) return;

            // Unconditional clear — if this effect references the image,
            // the server has removed it, so the reference is definitively stale.
            var set = _aiEffectRepository.GetByAnyImageCloudIdRef(imageCloudId);
            if (set.Count == 0) return;

            // One effect may hold the same id in several of the four image fields, for example as
            // both cover and last test result. Each matching field is nulled, and the effect is
            // saved once.
            foreach (var aiEffect in set)
            {
                if (aiEffect.CustomBackgroundImageCloudId == imageCloudId)
                    aiEffect.CustomBackgroundImageCloudId = null;

                if (aiEffect.CoverImageCloudId == imageCloudId)
                    aiEffect.CoverImageCloudId = null;

                if (aiEffect.LastTestInputImageCloudId == imageCloudId)
                    aiEffect.LastTestInputImageCloudId = null;

                if (aiEffect.LastTestResultImageCloudId == imageCloudId)
                    aiEffect.LastTestResultImageCloudId = null;

                // Saved with false as the second argument, whereas the other updates here pass
                // true.
                _aiEffectRepository.Update(aiEffect, false);
            }
        }

        /// <summary>
        /// The collections are get-only, so the instances never change and UI bindings stay
        /// attached while their contents are refreshed.
        /// </summary>
        public ObservableCollection<AiEffectCurrentEventViewModel> AiEffectsOfCurrentEvent { get; } = new();

        public ObservableCollection<AiEffectPopupViewModel> MyAiEffects { get; } = new();
        public ObservableCollection<AiEffectPopupViewModel> PublicAiEffects { get; } = new();
        public ObservableCollection<AiEffectPopupViewModel> EditorAiEffects { get; } = new();
        public ObservableCollection<AiEffectPopupViewModel> FavoriteAiEffects { get; } = new();
        public ObservableCollection<AiEffectPopupViewModel> DefaultAiEffects { get; } = new();

        private int PublicEffectRequestCount = 20;
        private List<MediaBindRecord> mediaJunctionRecords = new List<MediaBindRecord>();

        private readonly SemaphoreSlim _seedLock = new SemaphoreSlim(1, 1);
        private readonly HashSet<int> _seededEffectLocalIds = new HashSet<int>();
        private HashSet<string> _notAllowedCatalogCloudIds = new HashSet<string>();

        private readonly object _junctionAddLock = new object();

        /// <summary>
        /// Stores dependencies, subscribes to login changes, effect updates and permanent image
        /// deletions, then builds the coalescers and gates. The my, public, editor, favorite and
        /// default galleries each get a gate whose post delegate feeds its own coalescer. The
        /// current-event, order-change, own, editor, event and request-count coalescers are posted
        /// to directly.
        /// </summary>
        public AiEffectService(ImageProcessorLocalService imageProcessorLocalService, IApiClientService apiClientService, ILogger<AiEffectService> logger, IUserDialogNotifier userDialogNotifier, AiEffectRepository aiEffectRepository, AiEffectEventJunctionRepository aiEffectEventJunctionRepository, AiEffectResultRepository aiEffectResultRepository, IUiDispatcher uiDispatcher, ImageProcessorLocalService imageService, IAuthReadOnly auth, EventSyncPolicy syncPolicy)
        {
            _syncPolicy = syncPolicy;

            _aiEffectRepository = aiEffectRepository;
            _aiEffectEventJunctionRepository = aiEffectEventJunctionRepository;
            _imageProcessorLocalService = imageProcessorLocalService;
            _apiClientService = apiClientService;
            _logger = logger;
            _userDialogNotifier = userDialogNotifier;
            _aiEffectRepository = aiEffectRepository;
            _aiEffectResultRepository = aiEffectResultRepository;
            _imageService = imageService;
            _uiDispatcher = uiDispatcher;
            _auth = auth;
            _auth.LoginStatusChanged += _auth_LoginStatusChanged;
            _aiEffectRepository.EntityUpdated += _aiEffectRepository_EntityUpdated;
            _imageProcessorLocalService.Repository.EntityLocalIdPermanantlyDeleted += _imageProcessorLocalService_EntityLocalIdPermanantlyDeleted;

            _updateMyEffectsCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateMyEffectsGalleryAsync, _ => { });
            _updateMyEffectsDebouncer = new GalleryRefreshGate(
    name: "MyEffects",
    post: id => _updateMyEffectsCoalescer.Post(new UpdateRequest(id)),
    1000, 10000);

            _updatePublicEffectsCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdatePublicEffectsGalleryAsync, _ => { });
            _updatePublicEffectsDebouncer = new GalleryRefreshGate(
    name: "PublicEffects",
    post: id => _updatePublicEffectsCoalescer.Post(new UpdateRequest(id)),
    1000, 10000);

            _updateEditorEffectsCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateEditorEffectsGalleryAsync, _ => { });
            _updateEditorEffectsDebouncer = new GalleryRefreshGate(
    name: "EditorEffects",
    post: id => _updateEditorEffectsCoalescer.Post(new UpdateRequest(id)),
    1000, 10000);

            _effectsOfEventOrderChangeCoalescer = new LatestWinsCoalescer<OrderChangeRequest>(ProcessOrderChangeEffectsGalleryAsync, _ => { });
            _updateCurrentEffectsGalleryCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateCurrentEffectsGalleryAsync, _ => { });
            _updateFavoriteEffectsCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateFavoriteEffectsGalleryAsync, _ => { });
            _updateFavoriteEffectsDebouncer = new GalleryRefreshGate(
    name: "FavoriteEffects",
    post: id => _updateFavoriteEffectsCoalescer.Post(new UpdateRequest(id)),
    1000, 10000);

            _updateDefaultEffectsCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateDefaultEffectsGalleryAsync, _ => { });
            _updateDefaultEffectsDebouncer = new GalleryRefreshGate(
    name: "DefaultEffects",
    post: id => _updateDefaultEffectsCoalescer.Post(new UpdateRequest(id)),
    1000, 10000);

            _getOwnEffectsCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessGetOwnEffectsGalleryAsync, _ => { });
            _getEditorEffectsCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessGetEditorEffectsGalleryAsync, _ => { });
            _getEventEffectsCoalescer = new LatestWinsCoalescer<GetRequest>(ProcessGetEventAiMotionsGalleryAsync, _ => { });
            _increasePublicRequestCountCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessIncreasePublicRequestCountAsync, _ => { });
        }

        /// <summary>
        /// A true argument means logged in; any other change calls ClearService.
        /// </summary>
        private void _auth_LoginStatusChanged(object? sender, bool e)
        {
            if (e)
            {
                // The user id must be stored before the background task starts, because
                // CleanupNonOwnedFavorites compares effect owners against it.
                CurrentUserId = _auth.UserId;
                _seedEventLocalId = 0;
                _seedEventCloudId = null;
                // The repairs run off the calling thread in a fixed order. An exception in any
                // step is caught here, and the steps after it are skipped.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        ClearDuplicatedCloudIds();
                        CleanupNonOwnedFavorites();

                        // Cover recovery and ratio migration are started as separate tasks and not
                        // awaited, so they run alongside the default cleanup and the gallery
                        // requests below.
                        Task.Run(() => RecoverMissingCoverLinks());
                        Task.Run(() => MigrateCoverAspectRatios());

                        await CleanupUserOwnedDefaultsAsync();

                        // Both fetches are posted with -1 as the id, the same value used for the
                        // full-gallery refresh requests in this file.
                        _getOwnEffectsCoalescer.Post(new UpdateRequest(-1));
                        _getEditorEffectsCoalescer.Post(new UpdateRequest(-1));
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            else
            {
                ClearService();
            }
        }

        private void ClearService()
        {

        }

        /// <summary>
        /// Corrects stored cover aspect ratios that look unset, using the real ratio of the local
        /// cover image. Null and deleted effects are ignored.
        /// </summary>
        public void MigrateCoverAspectRatios()
        {
            try
            {
                var allEffects = AiEffectRepository.GetAll().Where(x => x != null && !x.Deleted).ToList();
                var total = allEffects.Count;

                int affected = 0;
                int updated = 0;
                int skipped = 0;

                foreach (var uiEffect in allEffects)
                {
                    double currentRatio = uiEffect.CoverAspectRatio;

                    // A ratio counts as unset when it is zero or negative, or within 0.001 of 1.0.
                    // For example, 1.0005 is migrated but 1.002 is kept.
                    bool needsMigration = currentRatio <= 0 || Math.Abs(currentRatio - 1.0) < 0.001;

                    if (!needsMigration)
                    {
                        continue;
                    }

                    affected++;

                    // Without a local cover image there are no dimensions to read, so the effect
                    // is counted as skipped.
                    if (uiEffect.CoverImageLocalId <= 0)
                    {
                        skipped++;
                        continue;
                    }

                    var coverImage = _imageService.Repository.GetById(uiEffect.CoverImageLocalId);
                    // A missing image, or one with a non-positive width or height, gives no usable
                    // ratio.
                    if (coverImage == null || coverImage.Width <= 0 || coverImage.Height <= 0)
                    {
                        skipped++;
                        continue;
                    }

                    double realRatio = coverImage.AspectRatio;

                    // A cover that really is square, such as stored 1.0 with an image ratio of
                    // 1.0, is left without a write.
                    if (Math.Abs(realRatio - currentRatio) < 0.001)
                    {
                        continue;
                    }

                    // For example, a stored 0 with a cover AspectRatio of 0.75 becomes
                    // CoverAspectRatio 0.75 and is saved at once.
                    uiEffect.CoverAspectRatio = realRatio;
                    AiEffectRepository.Update(uiEffect, true);
                    updated++;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Relinks effects that know their cover by cloud id but have lost the local id, for
        /// example CoverImageLocalId 0 with a non-empty CoverImageCloudId. Deleted and null effects
        /// are left alone.
        /// </summary>
        private void RecoverMissingCoverLinks()
        {
            try
            {
                var everything = AiEffectRepository.GetAll();
                var broken = everything.Where(x => x != null
                                                   && !x.Deleted
                                                   && x.CoverImageLocalId <= 0
                                                   && !string.IsNullOrEmpty(x.CoverImageCloudId)).ToList();

                // With nothing broken, no gallery refresh is requested.
                if (broken.Count == 0) return;

                var recovered = 0;

                foreach (var effect in broken)
                {
                    var imageResponse = _imageService.Repository.GetByCloudId(effect.CoverImageCloudId);
                    var image = imageResponse?.ResponseObject;

                    // Only images that have a LocalPath are linked; the rest stay unlinked until a
                    // later run finds them.
                    if (image == null || string.IsNullOrEmpty(image.LocalPath)) continue;

                    effect.CoverImageLocalId = image.LocalId;

                    // The ratio is copied only from images with a positive size; otherwise the
                    // stored ratio is kept.
                    if (image.Width > 0 && image.Height > 0)
                    {
                        effect.CoverAspectRatio = image.AspectRatio;
                    }

                    AiEffectRepository.Update(effect, true);
                    recovered++;
                }

                // A recovered cover can appear in several galleries, so the editor, default, my
                // and favorite lists are each refreshed once after the loop rather than once per
                // effect.
                if (recovered > 0)
                {
                    RequestUpdateEditorEffectsEffectsGalleryList();
                    RequestUpdateDefaultEffectsGalleryList();
                    RequestUpdateMyEffectsEffectsGalleryList(-1);
                    RequestUpdateFavoriteEffectsGalleryList(-1);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Unfavorites effects owned by another user. Effects with an empty OwnerUserId stay
        /// favorite, and if CurrentUserId is null every favorite that has an owner is cleared. The
        /// favorite gallery is refreshed only when at least one effect changed.
        /// </summary>
        private void CleanupNonOwnedFavorites()
        {
            var stale = AiEffectRepository.GetFavorites()
                .Where(x => !string.IsNullOrEmpty(x.OwnerUserId) && x.OwnerUserId != CurrentUserId)
                .ToList();

            foreach (var effect in stale)
            {
                effect.Favorite = false;
                AiEffectRepository.Update(effect, true);
            }

            if (stale.Count > 0)
            {
                RequestUpdateFavoriteEffectsGalleryList(-1);
            }
        }

        /// <summary>
        /// Forwards the event to RequestGetEventEffects.
        /// </summary>
        public void GetEventJuncs(EntityDbInfo entityDbInfo)
        {
            RequestGetEventEffects(entityDbInfo);
        }

        /// <summary>
        /// Unlike RequestGetEventEffects, this drops the request when there is no current event or
        /// the event has no cloud id yet.
        /// </summary>
        public void RequestGetCurrentEventEffects()
        {
            if (currentEventInfo == null) return;
            if (string.IsNullOrEmpty(currentEventInfo.CloudId)) return;
            var request = new GetRequest(currentEventInfo);
            _getEventEffectsCoalescer.Post(request);
        }

        /// <summary>
        /// Posts the given event with no null or cloud-id check.
        /// </summary>
        public void RequestGetEventEffects(EntityDbInfo eventDb)
        {
            var request = new GetRequest(eventDb);

            _getEventEffectsCoalescer.Post(request);
        }
    }
}
