/*
 * Keeps face-swap targets and their per-gallery junction records in step across the local
 * repositories, the UI and the cloud API. Each gallery's targets are exposed as an
 * ObservableCollection cached in _targetsByGallery. Refresh requests go to a per-gallery coalescer
 * whose handler, ProcessUpdateTargetListAsync, rebuilds that collection from junctions, targets
 * and images on the UI dispatcher. Creating a target imports an image, inserts a target row and
 * links it to a gallery through a junction, while deletes either remove local-only rows or issue
 * delete requests. After login, two coalesced pulls fetch the user's targets and junctions from
 * the server and reconcile them with local rows, and staged media are downloaded before
 * AtomicTargetSwap promotes a target to ready.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.FaceSwapLibrary.Models;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.FaceSwapLibrary.Models.ViewModels;
using GalriVio.Client.FaceSwapLibrary.Repositories;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models.Api;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace GalriVio.Client.FaceSwapLibrary.Services
{
    /// <summary>
    /// The base class is given selectors for a junction's gallery id, target id and sort order,
    /// plus a setter for the sort order, so its shared junction helper can add and reorder
    /// junctions of this type. INotifyPropertyChanged lets bindings re-read TargetsOfCurrentGallery
    /// whenever the current gallery or its contents change.
    /// </summary>
    public class FaceSwapTargetService : JunctionBoundServiceBase<FaceSwapTargetLocalEntity, FaceSwapTargetGalleryJunctionLocalEntity>, INotifyPropertyChanged
    {
        /// <summary>
        /// The pull requests post GalleryLocalId -1 because they cover every gallery. A
        /// ForceChangeId of -1 means no particular item is forced.
        /// </summary>
        public record UpdateRequest(int GalleryLocalId, int ForceChangeId = -1);
        /// <summary>
        /// FromId is matched against view-model LocalId values, which follow junction LocalIds.
        /// ToOrderId is the zero-based position the item should move to in the current gallery's
        /// collection.
        /// </summary>
        public record TargetOrderChangeRequest(int FromId, int ToOrderId);

        /// <summary>
        /// AspectRatio is never 0 here: GetUnusedTargetsSnapshot falls back to 1.0 when neither the
        /// target nor its image has a positive ratio.
        /// </summary>
        public record UnusedTargetItem(int TargetLocalId, int ImageLocalId, string Name, double AspectRatio);
        /// <summary>
        /// PendingCount counts orphan targets that cannot be shown yet: those not ready, those
        /// without an image id, and those whose image row is missing, deleted or has no local file.
        /// </summary>
        public record UnusedTargetsSnapshot(List<UnusedTargetItem> Items, int PendingCount);

        /// <summary>
        /// Name is copied into the new junction's Name. It is not written to the target itself.
        /// </summary>
        public record AttachTargetRequest(int TargetLocalId, string Name);

        private readonly FaceSwapTargetRepository _targetRepository;
        private readonly FaceSwapTargetGalleryJunctionRepository _junctionRepository;
        private readonly FaceSwapGalleryService _galleryService;
        private readonly ImageProcessorLocalService _imageService;
        private readonly IApiClientService _apiClientService;
        private readonly ILogger<FaceSwapTargetService> _logger;
        private readonly IUserDialogNotifier _userDialogNotifier;
        private readonly IUiDispatcher _uiDispatcher;
        private readonly IAuthReadOnly _auth;
        private readonly EventSyncPolicy _syncPolicy;

        /// <summary>
        /// The getter returns this shared instance when no gallery is current, so callers get an
        /// empty list rather than null. Nothing here adds items to it.
        /// </summary>
        private static readonly ObservableCollection<FaceSwapTargetViewModel> _emptyCollection = new();

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The first read for a gallery that is not cached creates its collection and queues a
        /// load. The caller therefore gets an empty collection that fills in after the load runs on
        /// the UI dispatcher.
        /// </summary>
        public ObservableCollection<FaceSwapTargetViewModel> TargetsOfCurrentGallery
        {
            get
            {
                if (CurrentParent == null) return _emptyCollection;
                return GetOrCreateTargetCollection(CurrentParent.LocalId);
            }
        }

        /// <summary>
        /// Maps a gallery LocalId to the one collection handed out for it. Reads and writes of this
        /// map happen under _cacheLock, because refresh handlers and UI callers touch it from
        /// different threads.
        /// </summary>
        private readonly Dictionary<int, ObservableCollection<FaceSwapTargetViewModel>> _targetsByGallery = new();
        private readonly object _cacheLock = new();
        /// <summary>
        /// Both counts are written only while the gallery being refreshed is the current one.
        /// TotalTargetCount is the number of distinct targets linked to the gallery, and
        /// PendingTargetCount is the number of those not yet ready to show.
        /// </summary>
        public int PendingTargetCount { get; private set; }
        public int TotalTargetCount { get; private set; }

        public ObservableCollection<FaceSwapTargetViewModel> GetTargetViewModelsOfGallery(int galleryLocalId) => GetOrCreateTargetCollection(galleryLocalId);

        /// <summary>
        /// True as soon as the collection exists, even while its first load is still queued and it
        /// is still empty.
        /// </summary>
        public bool IsGalleryTargetsCached(int galleryLocalId)
        {
            lock (_cacheLock) return _targetsByGallery.ContainsKey(galleryLocalId);
        }

        /// <summary>
        /// Creating and storing the collection inside the lock guarantees one collection per
        /// gallery even when several threads ask at once. ProcessUpdateTargetListAsync also calls
        /// this method. By then the entry exists, so it receives the same collection and posts no
        /// further refresh, which prevents a refresh loop.
        /// </summary>
        private ObservableCollection<FaceSwapTargetViewModel> GetOrCreateTargetCollection(int galleryLocalId)
        {
            lock (_cacheLock)
            {
                if (_targetsByGallery.TryGetValue(galleryLocalId, out var existing))
                    return existing;

                var newCollection = new ObservableCollection<FaceSwapTargetViewModel>();
                _targetsByGallery[galleryLocalId] = newCollection;

                RequestUpdateTargetsList(galleryLocalId, caller: nameof(GetOrCreateTargetCollection));
                return newCollection;
            }
        }

        /// <summary>
        /// Only removes the map entry. A collection already handed out stops receiving refreshes,
        /// and the next read builds and loads a new one. No property change is raised here.
        /// </summary>
        public void InvalidateGalleryCache(int galleryLocalId)
        {
            lock (_cacheLock) _targetsByGallery.Remove(galleryLocalId);
        }

        /// <summary>
        /// Issues a repository lookup on every call. The EntityUpdated handler uses it to decide
        /// whether a changed target affects the visible list.
        /// </summary>
        private bool IsTargetInCurrentGallery(int targetLocalId)
        {
            var parent = CurrentParent;
            if (parent == null) return false;
            return _junctionRepository.GetByTargetGalleryLocalId(targetLocalId, parent.LocalId) != null;
        }

        /// <summary>
        /// The values are copied and the map emptied under the lock, and the collections are
        /// cleared afterwards, because a lock block cannot contain an await. Views bound to the old
        /// collections see them emptied. The property change then makes bindings fetch a fresh,
        /// reloading collection.
        /// </summary>
        private async Task ClearAllCachedCollectionsAsync()
        {
            List<ObservableCollection<FaceSwapTargetViewModel>> snapshot;
            lock (_cacheLock)
            {
                snapshot = _targetsByGallery.Values.ToList();
                _targetsByGallery.Clear();
            }
            foreach (var col in snapshot)
                await _targetUpdater.ClearAsync(col);

            OnPropertyChanged(nameof(TargetsOfCurrentGallery));
        }

        /// <summary>
        /// Built with the UI dispatcher and LocalId selectors for view models and junctions. This
        /// class uses it only for ClearAsync.
        /// </summary>
        private readonly ObservableCollectionUpdater<FaceSwapTargetGalleryJunctionLocalEntity, FaceSwapTargetViewModel> _targetUpdater;
        /// <summary>
        /// Separate handlers for uploads (push) and downloads (pull). ClearService clears both once
        /// no coalescer is processing.
        /// </summary>
        private readonly MediaSyncHandler<FaceSwapTargetLocalEntity> _pushMediaSync;
        private readonly MediaSyncHandler<FaceSwapTargetLocalEntity> _pullMediaSync;

        private readonly LatestWinsCoalescer<TargetOrderChangeRequest> _targetOrderChangeCoalescer;
        private readonly LatestWinsCoalescer<UpdateRequest> _getOwnTargetsCoalescer;
        private readonly LatestWinsCoalescer<UpdateRequest> _getOwnTargetGalleryJuncsCoalescer;
        /// <summary>
        /// One coalescer per gallery, so a refresh posted for one gallery is not folded into a
        /// request for another. Entries are added by RequestUpdateTargetsList and are never removed
        /// here.
        /// </summary>
        private readonly ConcurrentDictionary<int, LatestWinsCoalescer<UpdateRequest>> _updateTargetListCoalescersByGallery = new();

        /// <summary>
        /// Builds a new list on every read. It includes the per-gallery coalescers that exist at
        /// that moment, so one created later shows up on the next read.
        /// </summary>
        private List<ILatestWinsCoalescer> _allCoalescers => new List<ILatestWinsCoalescer>()
        {
            _targetOrderChangeCoalescer,
            _getOwnTargetsCoalescer,
            _getOwnTargetGalleryJuncsCoalescer
        }.Concat(_updateTargetListCoalescersByGallery.Values).ToList();

        /// <summary>
        /// The base constructor receives the junction repository together with selectors for
        /// gallery id, target id and sort order. Subscriptions are made last, after every field the
        /// handlers use has been assigned.
        /// </summary>
        public FaceSwapTargetService(FaceSwapTargetRepository targetRepository, FaceSwapTargetGalleryJunctionRepository junctionRepository, FaceSwapGalleryService galleryService, ImageProcessorLocalService imageService, IApiClientService apiClientService, ILogger<FaceSwapTargetService> logger, IUserDialogNotifier userDialogNotifier, IUiDispatcher uiDispatcher, IAuthReadOnly auth, EventSyncPolicy syncPolicy)
            : base(junctionRepository, gj => gj.GalleryLocalId, gj => gj.TargetLocalId, gj => gj.SortOrder, (gj, order) => gj.SortOrder = order)
        {
            _targetRepository = targetRepository;
            _junctionRepository = junctionRepository;
            _galleryService = galleryService;
            // The gallery service is handed the same junction repository, so both services read
            // and write one set of junction rows.
            _galleryService.SetTargetGalleryJunctionRepository(junctionRepository);
            _imageService = imageService;
            _apiClientService = apiClientService;
            _logger = logger;
            _userDialogNotifier = userDialogNotifier;
            _uiDispatcher = uiDispatcher;
            _auth = auth;
            _syncPolicy = syncPolicy;
            _auth.LoginStatusChanged += _auth_LoginStatusChanged;

            // Every collection change the updater makes is marshalled through the UI dispatcher.
            Func<Action, Task> globalUiDispatcher = (action) => _uiDispatcher.InvokeAsync(action);
            _targetUpdater = new ObservableCollectionUpdater<FaceSwapTargetGalleryJunctionLocalEntity, FaceSwapTargetViewModel>(globalUiDispatcher, vm => vm.LocalId, e => e.LocalId);

            _pushMediaSync = new MediaSyncHandler<FaceSwapTargetLocalEntity>();
            _pullMediaSync = new MediaSyncHandler<FaceSwapTargetLocalEntity>();

            // Each coalescer is given its processing method as the handler and a no-op as the
            // second callback.
            _targetOrderChangeCoalescer = new LatestWinsCoalescer<TargetOrderChangeRequest>((req, token) => ProcessTargetOrderAsync(req, token), _ => { });
            _getOwnTargetsCoalescer = new LatestWinsCoalescer<UpdateRequest>((req, token) => ProcessGetOwnTargetsListAsync(req, token), _ => { });
            _getOwnTargetGalleryJuncsCoalescer = new LatestWinsCoalescer<UpdateRequest>((req, token) => ProcessGetOwnTargetGalleryJuncsListAsync(req, token), _ => { });

            _galleryService.CurrentGalleryChanged += OnCurrentGalleryChanged;
            _galleryService.CurrentParentChanged += OnGalleryParentChanged;
            // When a gallery becomes ready, the junction pull is requested again so that its
            // junctions can be fetched.
            _galleryService.GalleryBecameReady += (_, _) => RequestGetOwnTargetGalleryJuncs();
            // Raises a change for TargetsOfCurrentGallery only when the updated target has a
            // junction in the current gallery, so unrelated updates do not make bindings re-read.
            _targetRepository.EntityUpdated += (_, target) =>
            {
                if (target == null) return;
                if (IsTargetInCurrentGallery(target.LocalId))
                    OnPropertyChanged(nameof(TargetsOfCurrentGallery));
            };
        }

        /// <summary>
        /// Library of targets shown independently of galleries. It is filled by
        /// LoadAllTargetsFromRepository and grown by AddToAllTargets.
        /// </summary>
        public ObservableCollection<IGalleryItemBase> AllTargets { get; } = [];

        private DateTime dtLastActivity = DateTime.MinValue;
        /// <summary>
        /// True for 15 seconds after the last target creation, and both pulls return early while it
        /// holds. For example, a pull that starts 10 s after a creation does nothing, while one
        /// that starts 16 s after runs.
        /// </summary>
        private bool IsLoadingCreatingTarget => (DateTime.UtcNow - dtLastActivity).TotalSeconds < 15;
        /// <summary>
        /// Serialises the two asynchronous gallery-delete routines, so their junction deletes,
        /// view-model removals and resorts do not interleave.
        /// </summary>
        private readonly SemaphoreSlim _lock = new(1, 1);
        /// <summary>
        /// Guards AtomicTargetSwap, so two download completions for one target cannot promote it at
        /// the same time.
        /// </summary>
        protected readonly object _lockObject = new();

        /// <summary>
        /// Runs on the thread pool so the login event returns at once. The library is reloaded on
        /// both login and logout, but the server pulls and the aspect-ratio pass run only when e is
        /// true.
        /// </summary>
        private void _auth_LoginStatusChanged(object? sender, bool e)
        {
            Task.Run(() =>
            {
                LoadAllTargetsFromRepository();
                if (e)
                {
                    RequestGetOwnTargets();
                    RequestGetOwnTargetGalleryJuncs();

                    // Recompute aspect ratios for re-used targets stored with 1:1 by the old bug
                    Task.Run(() => MigrateAspectRatios());
                }
            });
        }

        /// <summary>
        /// Looks only at targets whose stored ratio is 0 or less, or within 0.001 of 1.0. Each such
        /// target takes its image's AspectRatio when the image exists with positive dimensions and
        /// the value differs by at least 0.001. For example, a stored 1.0 with an image ratio of
        /// 1.5 is updated, while an image ratio of 1.0004 leaves the target untouched. Any
        /// exception ends the pass.
        /// </summary>
        public void MigrateAspectRatios()
        {
            try
            {
                // Migrate ALL non-deleted targets — force local entity to image entity source of truth
                var all = _targetRepository.GetAll()
                    .Where(x => x != null && !x.Deleted)
                    .ToList();

                int total = all.Count;
                int fixed1x1 = 0;
                int corrected = 0;
                int skipped = 0;

                foreach (var target in all)
                {
                    var stored = target.AspectRatio;
                    if (stored <= 0 || Math.Abs(stored - 1.0) < 0.001)
                    {
                        fixed1x1++;
                        if (target.ImageLocalId <= 0) { skipped++; continue; }
                        var img = _imageService.Repository.GetById(target.ImageLocalId);
                        if (img == null || img.Width <= 0 || img.Height <= 0) { skipped++; continue; }
                        double realAR = img.AspectRatio;
                        if (Math.Abs(realAR - stored) < 0.001) continue;
                        target.AspectRatio = realAR;
                        _targetRepository.Update(target);
                        corrected++;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Wraps the gallery's local and cloud ids in an EntityDbInfo for the base class. A null
        /// gallery clears the current parent.
        /// </summary>
        private void OnCurrentGalleryChanged(object? sender, FaceSwapGalleryLocalEntity? gallery)
        {
            if (gallery != null)
            {
                var dummyParent = new EntityDbInfo(gallery.LocalId, gallery.CloudId);
                SetCurrentParent(dummyParent);
            }
            else
            {
                SetCurrentParent(null);
            }
        }

        private void OnGalleryParentChanged(object? sender, EntityDbInfo? newEvent)
        {
            // The clear is not awaited, so SetCurrentParent(null) runs while the cached
            // collections may still be emptying on the UI dispatcher.
            _ = ClearAllCachedCollectionsAsync();
            SetCurrentParent(null);
        }

        #region Abstract JunctionBoundServiceBase
        protected override int GetEntityLocalId(FaceSwapTargetLocalEntity entity)
            => entity.LocalId;

        /// <summary>
        /// Returns an initializer that the base class applies to a new junction. It copies both ids
        /// of each side and starts with an empty Name.
        /// </summary>
        protected override Action<FaceSwapTargetGalleryJunctionLocalEntity> ConfigureNewJunction(
            FaceSwapTargetLocalEntity target, EntityDbInfo galleryInfo)
        {
            return (j) =>
            {
                j.GalleryLocalId = galleryInfo.LocalId;
                j.GalleryCloudId = galleryInfo.CloudId;
                j.TargetLocalId = target.LocalId;
                j.TargetCloudId = target.CloudId;
                j.Name = string.Empty;
            };
        }

        /// <summary>
        /// Each junction row is saved again when its target or its gallery finishes syncing, so
        /// cloud ids that arrive later are persisted. The gallery handler is attached only if the
        /// gallery row still exists.
        /// </summary>
        protected override async Task OnJunctionAddedAsync(FaceSwapTargetGalleryJunctionLocalEntity junction,
            FaceSwapTargetLocalEntity target, EntityDbInfo galleryInfo)
        {
            junction.TargetSyncCompleted += (s, _) => _junctionRepository.Update((FaceSwapTargetGalleryJunctionLocalEntity)s, false);
            junction.GallerySyncCompleted += (s, _) => _junctionRepository.Update((FaceSwapTargetGalleryJunctionLocalEntity)s, false);
            junction.AttachTargetSyncHandler(target);

            var gallery = _galleryService.GalleryRepository.GetById(galleryInfo.LocalId);
            if (gallery != null) junction.AttachGallerySyncHandler(gallery);

            RequestUpdateTargetsList(galleryInfo.LocalId);
        }

        /// <summary>
        /// Removes view models whose LocalId equals the removed junction's LocalId, but only if
        /// that gallery's collection is cached. It then renumbers the remaining sort orders and
        /// queues a full rebuild.
        /// </summary>
        protected override async Task OnJunctionRemovedAsync(FaceSwapTargetGalleryJunctionLocalEntity junction,
            FaceSwapTargetLocalEntity target, int parentLocalId)
        {
            ObservableCollection<FaceSwapTargetViewModel>? collection;
            lock (_cacheLock)
                _targetsByGallery.TryGetValue(parentLocalId, out collection);

            if (collection != null)
            {
                await _uiDispatcher.InvokeAsync(() =>
                {
                    foreach (var vm in collection.Where(x => x.LocalId == junction.LocalId).ToList())
                        collection.Remove(vm);
                });
            }

            SortTargetsOfGalleryAndGiveNewSortOrderId(parentLocalId);
            RequestUpdateTargetsList(parentLocalId);
        }

        /// <summary>
        /// Bindings are notified before the queued refresh has run, so they may briefly show an
        /// empty or stale list until it completes.
        /// </summary>
        protected override void OnCurrentParentChanged(EntityDbInfo? oldParent, EntityDbInfo? newParent)
        {
            OnPropertyChanged(nameof(TargetsOfCurrentGallery));
            TargetsOfCurrentGalleryChanged?.Invoke(this, EventArgs.Empty);
            RequestUpdateItemsOfCurrentParent();
        }

        public override void RequestUpdateItemsOfCurrentParent(int forceUpdateLocalId = -1)
        {
            if (CurrentParent != null)
                RequestUpdateTargetsList(CurrentParent.LocalId, forceUpdateLocalId);
        }
        #endregion

        /// <summary>
        /// Returns the imported image's LocalId, or 0 when the import fails or yields no image.
        /// </summary>
        public int ImportImageForPending(string fullPath)
        {
            var imported = _imageService.ImportFromLocalPath(fullPath);
            if (imported == null || !imported.Success || imported.Image == null)
                return 0;
            return imported.Image.LocalId;
        }

        /// <summary>
        /// Rejects the call when there is no current gallery or its LocalId is 0 or less, and
        /// otherwise delegates with that gallery's LocalId.
        /// </summary>
        public async Task<CreateFaceSwapTargetResult> CreateFaceSwapTargetFromPathAsync(string fullPath, Action<int>? onImageImported = null)
        {
            if (CurrentParent == null) return new CreateFaceSwapTargetResult(false, null, "No gallery selected");
            if (CurrentParent.LocalId <= 0) return new CreateFaceSwapTargetResult(false, null, "Invalid gallery selection");
            return await CreateFaceSwapTargetFromPathAsync(fullPath, CurrentParent.LocalId, onImageImported);
        }

        /// <summary>
        /// A successful result means the image was imported, not that a target exists. When the
        /// image is already in the cloud the target is created now. Otherwise creation waits for
        /// the image's SyncCompleted event. onImageImported receives the image LocalId before any
        /// target work starts.
        /// </summary>
        public async Task<CreateFaceSwapTargetResult> CreateFaceSwapTargetFromPathAsync(
            string fullPath, int galleryLocalId, Action<int>? onImageImported = null)
        {
            if (galleryLocalId <= 0) return new CreateFaceSwapTargetResult(false, null, "Invalid gallery id");

            // Stamping the activity time makes both pulls skip for the next 15 seconds while
            // creation is under way.
            dtLastActivity = DateTime.UtcNow;

            var gallery = _galleryService.GalleryRepository.GetById(galleryLocalId);
            if (gallery == null) return new CreateFaceSwapTargetResult(false, null, "Gallery not found");

            string galleryCloudId = gallery.CloudId;

            var result = _imageService.ImportFromLocalPath(fullPath);
            if (!result.Success) return new CreateFaceSwapTargetResult(false, null, result.Message);

            var image = result.Image!;
            onImageImported?.Invoke(image.LocalId);

            // A target needs an uploaded image. If the image is already in the cloud the target
            // can be created and reported immediately, and a failure raises TargetGenerationFailed
            // with the result code.
            if (image.IsCloudObjectExist)
            {
                var targetResult = await CreateFaceSwapTargetFromImageEntity(image, galleryLocalId, galleryCloudId);
                if (!targetResult.Success)
                {
                    TargetGenerationFailed?.Invoke(this, new TargetGenerationFailedArg(image, targetResult.ResultCode));
                    return new CreateFaceSwapTargetResult(false, image, targetResult.ResultCode.ToString());
                }
                RequestUpdateTargetsList(galleryLocalId);
                TargetGenerated?.Invoke(this, new TargetGeneratedArg(image, targetResult.Target!));
            }
            else
            {
                EventHandler? handler = null;
                // Returns without work when the sender is not an image or the captured image still
                // reports no cloud object. Otherwise it creates the target from the sender and
                // raises the same events as the immediate branch.
                handler = async (sender, e) =>
                {
                    var img = sender as ImageLocalEntity;
                    if (img == null || !image.IsCloudObjectExist) return;
                    var targetResult = await CreateFaceSwapTargetFromImageEntity(img, galleryLocalId, galleryCloudId);
                    if (!targetResult.Success)
                    {
                        TargetGenerationFailed?.Invoke(this, new TargetGenerationFailedArg(image, targetResult.ResultCode));
                        return;
                    }
                    RequestUpdateTargetsList(galleryLocalId);
                    TargetGenerated?.Invoke(this, new TargetGeneratedArg(img, targetResult.Target!));
                };
                image.SyncCompleted += handler;
            }

            // Queued in both branches. In the cloud branch it follows the refresh already posted
            // above.
            RequestUpdateTargetsList(galleryLocalId);
            return new CreateFaceSwapTargetResult(true, image, "");
        }

        /// <summary>
        /// Runs only for a gallery with no junctions, so calling it again after seeding does
        /// nothing. Each of the 34 bundled images is tried on its own, and an import failure or
        /// exception skips only that one.
        /// </summary>
        public async Task SeedDefaultGalleryTargetsAsync(int galleryLocalId, string galleryCloudId, [CallerMemberName] string caller = "")
        {
            var existing = _junctionRepository.GetListByGalleryLocalId(galleryLocalId);
            if (existing.Count > 0) return;

            for (int i = 1; i <= 34; i++)
            {
                try
                {
                    // D2 pads the number to two digits: 1 gives "GalriVio_Faceswap_01.jpg".
                    string resourceName = $"GalriVio_Faceswap_{i:D2}.jpg";
                    var result = await _imageService.ImportFromResources(resourceName);
                    if (!result.Success) continue;
                    await CreateFaceSwapTargetFromImageEntity(result.Image!, galleryLocalId, galleryCloudId);
                }
                catch { }
            }
        }

        /// <summary>
        /// Uses the current gallery's ids, and returns DurianRuntimeError with no target when no
        /// gallery is current.
        /// </summary>
        internal async Task<FaceSwapTargetResult> CreateFaceSwapTargetFromImageEntity(ImageLocalEntity image)
        {
            if (CurrentParent == null) return new FaceSwapTargetResult(false, FaceSwapResultCode.DurianRuntimeError, null);
            return await CreateFaceSwapTargetFromImageEntity(image, CurrentParent.LocalId, CurrentParent.CloudId);
        }

        /// <summary>
        /// Reuses any target already built from this image, found first by image LocalId and then
        /// by image CloudId, and only links it to the gallery. Otherwise it inserts a LocalOnly
        /// target and links it. If linking fails the new target is deleted again.
        /// </summary>
        internal async Task<FaceSwapTargetResult> CreateFaceSwapTargetFromImageEntity(ImageLocalEntity image, int galleryLocalId, string galleryCloudId)
        {
            dtLastActivity = DateTime.UtcNow;

            FaceSwapTargetLocalEntity? existingTarget = _targetRepository.GetByImageLocalId(image.LocalId);
            if (existingTarget == null)
                existingTarget = _targetRepository.GetByImageCloudId(image.CloudId);

            if (existingTarget != null)
            {
                AddTargetToGallery(existingTarget, galleryLocalId, galleryCloudId);
                return new FaceSwapTargetResult(true, FaceSwapResultCode.Success, existingTarget);
            }

            var target = new FaceSwapTargetLocalEntity()
            {
                ImageLocalId = image.LocalId,
                ImageCloudId = image.CloudId,
                CurrentSyncStatus = SyncStatus.LocalOnly,
                AspectRatio = image.Width > 0 && image.Height > 0 ? image.AspectRatio : 0
            };


            // When this target finishes syncing it is added to the AllTargets library.
            target.SyncCompleted += FaceSwapTarget_SyncCompleted;

            var response = _targetRepository.Insert(target);
            if (!response.Success)
                return new FaceSwapTargetResult(response.Success, FaceSwapResultCode.DurianRuntimeError, null);

            // If the image has not been uploaded, the push handler writes its cloud id into the
            // target once the upload completes. It reloads the target by id and checks that it
            // still points at the same image, so a changed or deleted target is not overwritten.
            if (!image.IsCloudObjectExist)
            {
                int targetLocalId = target.LocalId;
                _pushMediaSync.AttachPushHandler(image, targetLocalId, MediaType.Image, (cloudId) =>
                {
                    var reloaded = _targetRepository.GetById(targetLocalId);
                    if (reloaded != null && reloaded.ImageLocalId == image.LocalId)
                    {
                        reloaded.ImageCloudId = cloudId;
                        _targetRepository.Update(reloaded, false);
                    }
                });
            }
            else
            {
                target.ImageCloudId = image.CloudId;
            }

            var junctionInsertedResponse = AddTargetToGallery(target, galleryLocalId, galleryCloudId);
            if (!junctionInsertedResponse.Success)
            {
                // Only the target created just above is removed here. A reused target is returned
                // before this point.
                DeleteFaceSwapTarget(target);
                return new FaceSwapTargetResult(false, FaceSwapResultCode.DurianRuntimeError, null);
            }

            return new FaceSwapTargetResult(response.Success, FaceSwapResultCode.Success, response.ResponseObject!);
        }

        /// <summary>
        /// The sender is cast back to the target. Senders of any other type are ignored.
        /// </summary>
        private void FaceSwapTarget_SyncCompleted(object? sender, EventArgs e)
        {
            if (sender is FaceSwapTargetLocalEntity target)
                AddToAllTargets(target);
        }

        private RepositoryResponse<FaceSwapTargetGalleryJunctionLocalEntity> AddTargetToCurrentGallery(FaceSwapTargetLocalEntity target)
        {
            if (CurrentParent == null) return new RepositoryResponse<FaceSwapTargetGalleryJunctionLocalEntity>(false);
            return AddTargetToGallery(target, CurrentParent.LocalId, CurrentParent.CloudId);
        }

        /// <summary>
        /// An existing junction is returned as a success carrying that junction, so callers treat
        /// re-linking as done rather than as an error.
        /// </summary>
        private RepositoryResponse<FaceSwapTargetGalleryJunctionLocalEntity> AddTargetToGallery(FaceSwapTargetLocalEntity target, int galleryLocalId, string galleryCloudId)
        {
            var existingJunc = _junctionRepository.GetByTargetGalleryLocalId(target.LocalId, galleryLocalId);
            if (existingJunc != null) return new RepositoryResponse<FaceSwapTargetGalleryJunctionLocalEntity>(true) { Message = "Already exist!", ResponseObject = existingJunc };

            var junctionInsertedResponse = JunctionHelper.Add(galleryLocalId, target.LocalId, (j) =>
            {
                j.GalleryLocalId = galleryLocalId;
                j.GalleryCloudId = galleryCloudId;
                j.TargetLocalId = target.LocalId;
                j.TargetCloudId = target.CloudId;
                j.Name = string.Empty;
            }, true);

            // A failed junction insert is returned to the caller, which removes only a target it
            // has just created.
            if (!junctionInsertedResponse.Success)
            {
                return junctionInsertedResponse;
            }

            // Every new junction is saved again when its target or gallery finishes syncing, so
            // cloud ids assigned later reach the row.
            var targetGalleryJunction = junctionInsertedResponse.ResponseObject!;
            targetGalleryJunction.TargetSyncCompleted += (s, _) => _junctionRepository.Update((FaceSwapTargetGalleryJunctionLocalEntity)s, false);
            targetGalleryJunction.GallerySyncCompleted += (s, _) => _junctionRepository.Update((FaceSwapTargetGalleryJunctionLocalEntity)s, false);
            targetGalleryJunction.AttachTargetSyncHandler(target);

            var gallery = _galleryService.GalleryRepository.GetById(galleryLocalId);
            if (gallery != null) targetGalleryJunction.AttachGallerySyncHandler(gallery);

            return junctionInsertedResponse;
        }

        /// <summary>
        /// Junctions that exist in the cloud get a delete request, and local-only ones are removed
        /// outright. The target itself is removed outright only if it had no junctions and no cloud
        /// object. The junction count is taken before the deletes, so a target with one local-only
        /// junction still goes through DeleteRequest.
        /// </summary>
        internal void DeleteFaceSwapTarget(FaceSwapTargetLocalEntity target, [CallerMemberName] string caller = "")
        {
            var juncs = _junctionRepository.GetListByTargetLocalId(target.LocalId);
            foreach (var junc in juncs)
            {
                if (junc.IsCloudObjectExist)
                    _junctionRepository.DeleteRequest(junc);
                else
                    _junctionRepository.Delete(junc);
            }

            if (juncs.Count == 0 && !target.IsCloudObjectExist)
                _targetRepository.Delete(target);
            else
                _targetRepository.DeleteRequest(target);

            RequestUpdateCurrentTargetsList();
        }

        /// <summary>
        /// Returns immediately, and the work runs on the thread pool under _lock. A junction whose
        /// target row is gone is deleted outright. If a delete fails, its view model stays in the
        /// list. Sort orders are renumbered after each junction.
        /// </summary>
        public void DeleteTargetFromGallery(int targetLocalId, int galleryLocalId, [CallerMemberName] string caller = "")
        {
            _ = Task.Run(async () =>
            {
                await _lock.WaitAsync();
                try
                {
                    var juncs = _junctionRepository.GetListByTargetGalleryLocalId(targetLocalId, galleryLocalId);
                    foreach (var junc in juncs)
                    {
                        if (junc == null) continue;
                        var targetForJunc = _targetRepository.GetById(junc.TargetLocalId);
                        if (targetForJunc == null)
                        {
                            _junctionRepository.Delete(junc);
                        }
                        else
                        {
                            // LocalOnly junctions never reached the server, so they can be deleted
                            // locally. Other junctions need a delete request so the server learns
                            // of the removal.
                            var deleteResponse = junc.CurrentSyncStatus == SyncStatus.LocalOnly
                                ? _junctionRepository.Delete(junc)
                                : _junctionRepository.DeleteRequest(junc);

                            if (!deleteResponse.Success) continue;
                        }

                        ObservableCollection<FaceSwapTargetViewModel>? collection;
                        lock (_cacheLock)
                            _targetsByGallery.TryGetValue(galleryLocalId, out collection);

                        if (collection != null)
                        {
                            await _uiDispatcher.InvokeAsync(() =>
                            {
                                foreach (var vm in collection.Where(x => x.LocalId == junc.LocalId).ToList())
                                    collection.Remove(vm);
                            });
                        }

                        SortTargetsOfGalleryAndGiveNewSortOrderId(galleryLocalId);
                    }
                }
                finally
                {
                    _lock.Release();
                }
            });
        }

        /// <summary>
        /// Returns immediately, and the work runs on the thread pool under _lock. A junction that
        /// is already gone only has its stale view model removed. A failed delete shows an error
        /// dialog, but the view model is still removed and the gallery is still resorted.
        /// </summary>
        public void DeleteTargetFromCurrentGallery(int juncLocalId)
        {
            if (CurrentParent == null) return;

            _ = Task.Run(async () =>
            {
                await _lock.WaitAsync();
                try
                {
                    var junc = _junctionRepository.GetById(juncLocalId);
                    if (junc == null)
                    {
                        // The view model may outlive its junction row, so it is removed from the
                        // visible list even though there is nothing left to delete.
                        var stale = TargetsOfCurrentGallery;
                        await _uiDispatcher.InvokeAsync(() =>
                        {
                            foreach (var vm in stale.Where(x => x.LocalId == juncLocalId).ToList())
                                stale.Remove(vm);
                        });
                        return;
                    }

                    if (_targetRepository.GetById(junc.TargetLocalId) == null)
                    {
                        _junctionRepository.Delete(junc);
                    }
                    else if (junc.CurrentSyncStatus == SyncStatus.LocalOnly)
                    {
                        var deleteResponse = _junctionRepository.Delete(junc);
                        if (!deleteResponse.Success)
                            _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error, deleteResponse.Message, "Delete Error!", "OK");
                    }
                    else
                    {
                        var deleteResponse = _junctionRepository.DeleteRequest(junc);
                        if (!deleteResponse.Success)
                            _userDialogNotifier.ShowDialogMessageAsync(UserDialogNotifierType.Error, deleteResponse.Message, "Delete Error!", "OK");
                    }

                    var collection = TargetsOfCurrentGallery;
                    await _uiDispatcher.InvokeAsync(() =>
                    {
                        foreach (var vm in collection.Where(x => x.LocalId == juncLocalId).ToList())
                            collection.Remove(vm);
                    });

                    SortTargetsOfGalleryAndGiveNewSortOrderId(CurrentParent.LocalId);
                }
                finally
                {
                    _lock.Release();
                }
            });
        }

        /// <summary>
        /// Only the request is posted. The move happens later in ProcessTargetOrderAsync.
        /// </summary>
        public void PutTargetOrderToOtherTargetOrder(int fromId, int toOrderId, bool force)
        {
            _targetOrderChangeCoalescer.Post(new TargetOrderChangeRequest(fromId, toOrderId));
        }

        /// <summary>
        /// Renumbers junction sort orders first, then moves the view model on the UI thread and
        /// renumbers every OrderId. For example, with view-model ids [7, 9, 4], FromId 4 and
        /// ToOrderId 0 give oldIdx 2, so Move(2, 0) yields [4, 7, 9] with OrderIds 0, 1, 2.
        /// </summary>
        private async Task ProcessTargetOrderAsync(TargetOrderChangeRequest r, CancellationToken ct)
        {
            if (CurrentParent == null) return;

            SortTargetsOfGalleryAndGiveNewSortOrderId(CurrentParent.LocalId);

            var collection = TargetsOfCurrentGallery;

            await _uiDispatcher.InvokeAsync(() =>
            {
                var ids = collection.Select(x => x.LocalId).ToList();
                var oldIdx = ids.IndexOf(r.FromId);

                if (oldIdx == r.ToOrderId) return;
                if (oldIdx < 0 || r.ToOrderId < 0) return;

                collection.Move(oldIdx, r.ToOrderId);

                for (int i = 0; i < collection.Count; i++)
                    if (collection[i].OrderId != i)
                        collection[i].OrderId = i;
            });

            // The queued refresh rebuilds the list from junction SortOrder. The moved order
            // therefore lasts only if SaveCurrentTargetOrder has written it to the junctions
            // before the refresh runs.
            RequestUpdateCurrentTargetsList();
        }

        /// <summary>
        /// Writes each item's list index into its junction's SortOrder, saving only junctions whose
        /// value changed. It also aligns OrderId with the index. View models without a junction are
        /// skipped.
        /// </summary>
        public void SaveCurrentTargetOrder()
        {
            if (CurrentParent == null) return;
            var current = TargetsOfCurrentGallery;
            for (int i = 0; i < current.Count; i++)
            {
                var vm = current[i];
                if (vm.TargetGalleryJunc == null) continue;
                if (vm.TargetGalleryJunc.SortOrder != i)
                {
                    vm.TargetGalleryJunc.SortOrder = i;
                    _junctionRepository.Update(vm.TargetGalleryJunc, false);
                }
                if (vm.OrderId != i)
                    vm.OrderId = i;
            }
        }

        /// <summary>
        /// Several junctions that link the same target count once, and junctions with no local
        /// target id are ignored.
        /// </summary>
        public int GetTargetCountByGallery(int galleryLocalId)
        {
            return _junctionRepository.GetListByGalleryLocalId(galleryLocalId)
                .Where(j => j.TargetLocalId > 0)
                .Select(j => j.TargetLocalId)
                .Distinct()
                .Count();
        }

        /// <summary>
        /// The first maxCount junctions by SortOrder are chosen before targets are checked. Targets
        /// that are not ready, are deleted or have no image drop out rather than being replaced, so
        /// with 4 junctions and one target not ready the result holds 3 image ids, in junction
        /// order.
        /// </summary>
        public List<int> GetMosaicImageLocalIds(int galleryLocalId, int maxCount = 4)
        {
            var juncs = _junctionRepository.GetListByGalleryLocalId(galleryLocalId)
                .OrderBy(j => j.SortOrder)
                .Take(maxCount)
                .ToList();
            if (juncs.Count == 0) return [];

            var targetLocalIds = juncs.Select(j => j.TargetLocalId).ToList();
            var targets = _targetRepository.GetByLocalIds(targetLocalIds)
                .Where(t => !t.NotReadyToUse && !t.Deleted && t.ImageLocalId > 0)
                .ToDictionary(t => t.LocalId);

            var result = new List<int>();
            foreach (var junc in juncs)
            {
                if (targets.TryGetValue(junc.TargetLocalId, out var target))
                    result.Add(target.ImageLocalId);
            }
            return result;
        }

        /// <summary>
        /// Callers in this class use it only for its reordering and ignore the returned next sort
        /// order.
        /// </summary>
        private int SortTargetsOfGalleryAndGiveNewSortOrderId(int galleryLocalId)
        {
            return JunctionHelper.ReorderAndGetNextSortOrder(galleryLocalId);
        }

        /// <summary>
        /// GetOrAdd creates the gallery's coalescer on first use, and every later request for that
        /// gallery goes through the same one.
        /// </summary>
        public void RequestUpdateTargetsList(int galleryLocalId, int forceId = -1, [CallerMemberName] string caller = "")
        {
            _updateTargetListCoalescersByGallery.GetOrAdd(galleryLocalId,
                _ => new LatestWinsCoalescer<UpdateRequest>((req, token) => ProcessUpdateTargetListAsync(req, token), _ => { }))
                .Post(new UpdateRequest(galleryLocalId, forceId));
        }

        public void RequestUpdateCurrentTargetsList(int forceId = -1, [CallerMemberName] string caller = "")
        {
            if (CurrentParent == null) return;
            RequestUpdateTargetsList(CurrentParent.LocalId, forceId, caller);
        }

        /// <summary>
        /// After a short delay, rebuilds one gallery's collection from its junctions, target rows
        /// and image rows, and updates the counts when that gallery is current. Any exception ends
        /// the rebuild and leaves the collection as it was.
        /// </summary>
        private async Task ProcessUpdateTargetListAsync(UpdateRequest request, CancellationToken token)
        {
            // A cancelled delay ends the run before the collection is touched.
            try { await Task.Delay(200, token); } catch (TaskCanceledException) { return; }

            try
            {
                var galleryLocalId = request.GalleryLocalId;
                var collection = GetOrCreateTargetCollection(galleryLocalId);
                var isCurrentGallery = CurrentParent != null && CurrentParent.LocalId == galleryLocalId;

                var gallery = _galleryService.GalleryRepository.GetById(galleryLocalId);
                // A missing or deleted gallery has its collection emptied and, if it is current,
                // its counts set to 0.
                if (gallery == null || gallery.Deleted)
                {
                    if (isCurrentGallery) { TotalTargetCount = 0; PendingTargetCount = 0; }
                    await _targetUpdater.ClearAsync(collection);
                    return;
                }

                var juncs = _junctionRepository.GetListByGalleryLocalId(galleryLocalId).ToList();
                if (juncs.Count == 0)
                {
                    if (isCurrentGallery) { TotalTargetCount = 0; PendingTargetCount = 0; }
                    await _uiDispatcher.InvokeAsync(() => { if (collection.Count > 0) collection.Clear(); });
                    return;
                }

                // Junctions that know only their target's cloud id are linked to the local target
                // once a row with that cloud id exists, and the link is saved.
                foreach (var junc in juncs.Where(j => j.TargetLocalId <= 0 && !string.IsNullOrEmpty(j.TargetCloudId)).ToList())
                {
                    var targetFromRepo = _targetRepository.GetByCloudId(junc.TargetCloudId!);
                    if (targetFromRepo.Success && targetFromRepo.ResponseObject != null && targetFromRepo.ResponseObject.LocalId > 0)
                    {
                        junc.TargetLocalId = targetFromRepo.ResponseObject.LocalId;
                        _junctionRepository.Update(junc);
                    }
                }

                // Junctions whose target still has no local row are left out of this build.
                juncs = juncs.Where(j => j.TargetLocalId > 0).ToList();
                if (juncs.Count == 0)
                {
                    if (isCurrentGallery) { TotalTargetCount = 0; PendingTargetCount = 0; }
                    await _uiDispatcher.InvokeAsync(() => { if (collection.Count > 0) collection.Clear(); });
                    return;
                }

                // Keeps one junction per target, the one with the lowest SortOrder, and orders the
                // result by SortOrder. For example, target 5 linked by junctions with SortOrder 3
                // and 1 keeps the one with SortOrder 1.
                var allTargets = juncs
                    .GroupBy(j => j.TargetLocalId)
                    .Select(g => g.OrderBy(x => x.SortOrder).First())
                    .OrderBy(j => j.SortOrder)
                    .ToList();

                var distinctTargetLocalIds = allTargets.Select(j => j.TargetLocalId).Distinct().ToList();
                var targets = _targetRepository.GetByLocalIds(distinctTargetLocalIds)
                    .Where(t => !t.Deleted)
                    .ToList();

                // Only targets marked ready are shown. The rest count toward PendingTargetCount.
                var readyTargets = targets.Where(t => !t.NotReadyToUse).ToList();
                var readyImageLocalIds = readyTargets.Select(t => t.ImageLocalId).Distinct().ToList();
                var readyImages = _imageService.Repository.GetByLocalIds(readyImageLocalIds);

                var aspectRatioDict = new Dictionary<int, double>();
                var thumbnailPathDict = new Dictionary<int, string>();
                foreach (var img in readyImages)
                {
                    // The ratio defaults to 1.0 and otherwise is height over width, so an image
                    // 800 wide and 1200 tall gives 1.5.
                    double ar = 1.0;
                    if (img.Width > 0 && img.Height > 0)
                        ar = (double)img.Height / img.Width;
                    aspectRatioDict[img.LocalId] = ar;

                    // Only the file name of the stored path is kept and joined to the repository's
                    // current storage folder. The thumbnail variant is preferred, with the full
                    // image file as the fallback.
                    var thumb = img.Variants?.FirstOrDefault(v => v.VariantType == ImageVariantType.Thumb);
                    if (thumb != null && !string.IsNullOrEmpty(thumb.LocalPath))
                    {
                        string thumbFile = Path.GetFileName(thumb.LocalPath);
                        string thumbPath = Path.Combine(_imageService.Repository.LocalStoragePath, thumbFile);
                        thumbnailPathDict[img.LocalId] = thumbPath;
                    }
                    else if (!string.IsNullOrEmpty(img.LocalPath))
                    {
                        var fileName = Path.GetFileName(img.LocalPath);
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            var thumbPath = Path.Combine(_imageService.Repository.LocalStoragePath, fileName);
                            thumbnailPathDict[img.LocalId] = thumbPath;
                        }
                    }
                }

                // When no linked target is ready, every linked target counts as pending and the
                // list is emptied.
                if (readyTargets.Count == 0)
                {
                    if (isCurrentGallery) { TotalTargetCount = allTargets.Count; PendingTargetCount = allTargets.Count; }
                    await _uiDispatcher.InvokeAsync(() =>
                    {
                        collection.Clear();
                        if (CurrentParent != null && CurrentParent.LocalId == request.GalleryLocalId)
                        {
                            OnPropertyChanged(nameof(TargetsOfCurrentGallery));
                            TargetsOfCurrentGalleryChanged?.Invoke(this, EventArgs.Empty);
                        }
                    });
                    return;
                }


                // Iterating allTargets keeps the SortOrder order while pairing each ready target
                // with its junction.
                var targetDict = readyTargets.ToDictionary(t => t.LocalId);
                var finalList = new List<(FaceSwapTargetLocalEntity Target, FaceSwapTargetGalleryJunctionLocalEntity Junc)>();

                foreach (var junc in allTargets)
                {
                    if (targetDict.TryGetValue(junc.TargetLocalId, out var target))
                        finalList.Add((target, junc));
                }

                if (isCurrentGallery)
                {
                    TotalTargetCount = allTargets.Count;
                    // For example, 10 linked targets of which 7 are ready give TotalTargetCount 10
                    // and PendingTargetCount 3.
                    PendingTargetCount = Math.Max(0, allTargets.Count - finalList.Count);
                }

                if (finalList.Count == 0)
                {
                    await _uiDispatcher.InvokeAsync(() =>
                    {
                        collection.Clear();
                        if (CurrentParent != null && CurrentParent.LocalId == request.GalleryLocalId)
                        {
                            OnPropertyChanged(nameof(TargetsOfCurrentGallery));
                            TargetsOfCurrentGalleryChanged?.Invoke(this, EventArgs.Empty);
                        }
                    });
                    return;
                }

                // Existing view models are reused by target LocalId so bound items keep their
                // identity. New ones get an UpdateDb callback that saves their junction. The
                // collection is then cleared and refilled in the new order inside one dispatcher
                // call.
                await _uiDispatcher.InvokeAsync(() =>
                {
                    var collectionDict = collection
                        .GroupBy(vm => vm.Target.LocalId)
                        .ToDictionary(g => g.Key, g => g.First());

                    var desiredList = new List<FaceSwapTargetViewModel>();
                    int orderId = 0;

                    foreach (var (target, junc) in finalList)
                    {
                        if (!collectionDict.TryGetValue(target.LocalId, out var vm))
                        {
                            vm = new FaceSwapTargetViewModel(target, junc)
                            {
                                UpdateDb = () => { _junctionRepository.Update(vm.TargetGalleryJunc!, false); }
                            };
                        }
                        else
                        {
                            vm.Target = target;
                            vm.TargetGalleryJunc = junc;
                        }

                        // The image ratio is written onto the target entity in memory. It is not
                        // saved to the repository here.
                        if (aspectRatioDict.TryGetValue(target.ImageLocalId, out double readyAR) && readyAR > 0)
                            target.AspectRatio = readyAR;

                        if (thumbnailPathDict.TryGetValue(target.ImageLocalId, out var thumbPath))
                            vm.ThumbnailPath = thumbPath;

                        // OrderId is the zero-based position in the rebuilt list, which matches
                        // the SortOrder order.
                        vm.OrderId = orderId++;
                        desiredList.Add(vm);
                    }

                    collection.Clear();
                    foreach (var vm in desiredList) collection.Add(vm);
                });

                // Bindings and the TargetsOfCurrentGalleryChanged event are notified only when the
                // refreshed gallery is still the current one.
                if (CurrentParent != null && CurrentParent.LocalId == request.GalleryLocalId)
                {
                    await _uiDispatcher.InvokeAsync(() =>
                    {
                        OnPropertyChanged(nameof(TargetsOfCurrentGallery));
                        TargetsOfCurrentGalleryChanged?.Invoke(this, EventArgs.Empty);
                    });
                }
            }
            catch { }
        }

        public void RequestGetOwnTargets()
        {
            _getOwnTargetsCoalescer.Post(new UpdateRequest(-1, -1));
        }

        public void RequestGetOwnTargetGalleryJuncs()
        {
            _getOwnTargetGalleryJuncsCoalescer.Post(new UpdateRequest(-1, -1));
        }

        /// <summary>
        /// Skips while a target is being created or no user is signed in. Local cloud ids of ready
        /// targets are sent as exclusions, so the server returns the other targets. Each returned
        /// target is then deleted, restaged or inserted locally.
        /// </summary>
        private async Task ProcessGetOwnTargetsListAsync(UpdateRequest request, CancellationToken token)
        {
            if (IsLoadingCreatingTarget) return;

            if (string.IsNullOrEmpty(_auth.UserId)) return;

            List<string> exceptCloudIds = _targetRepository.GetAll()
                .Where(x => x.IsCloudObjectExist && !x.NotReadyToUse)
                .Select(x => x.CloudId!)
                .ToList();

            GetOwnFaceSwapTargetsRequest postData = new GetOwnFaceSwapTargetsRequest()
            {
                ExceptCloudIds = exceptCloudIds,
            };

            var getOwnTargetsResponse = await this._apiClientService.SendPostRequest<GetOwnFaceSwapTargetsRequest, GetOwnFaceSwapTargetsResponse>("faceswap/getowntarget", postData, 60);
            if (!getOwnTargetsResponse.Success)
                return;

            foreach (var targerRecord in getOwnTargetsResponse.FaceSwapTargets)
            {
                var messageResponse = _targetRepository.GetByCloudId(targerRecord.CloudId);
                if (messageResponse.Success)
                {
                    var targetRecordLocal = messageResponse.ResponseObject!;
                    // A deletion on either side removes the local target, but only when the sync
                    // policy allows reconciling now.
                    if (targetRecordLocal.Deleted || targerRecord.IsDeleted)
                    {
                        if (_syncPolicy.ShouldReconcileNow())
                            DeleteFaceSwapTarget(targetRecordLocal);
                    }
                    else if (targetRecordLocal.NotReadyToUse)
                    {
                        // A target that is not ready only refreshes its staging parameters. Its
                        // current parameters stay as they are until AtomicTargetSwap promotes it.
                        targetRecordLocal.UpdateStagingParameters(targerRecord, 1, DateTime.UtcNow);
                        _targetRepository.Update(targetRecordLocal, false);
                    }
                }
                else
                {
                    // A target created locally from the same image already shares its image cloud
                    // id, so it receives the server's cloud id instead of becoming a duplicate.
                    // With no match, a new row marked not ready is created.
                    var imageLocalByCloudId = _targetRepository.GetByImageCloudId(targerRecord.ImageCloudId);
                    if (imageLocalByCloudId == null)
                    {
                        imageLocalByCloudId = new FaceSwapTargetLocalEntity();
                        imageLocalByCloudId.NotReadyToUse = true;
                    }

                    imageLocalByCloudId.UpdateStagingParameters(targerRecord, 1, DateTime.UtcNow);
                    imageLocalByCloudId.CloudId = targerRecord.CloudId;
                    _targetRepository.Upsert(imageLocalByCloudId);
                }
            }

            if (getOwnTargetsResponse.FaceSwapTargets != null
                && getOwnTargetsResponse.FaceSwapTargets.Count > 0
                && _syncPolicy.ShouldReconcileNow())
            {
                // Targets just received may belong to galleries, so the junction pull is queued
                // when the server returned any and the policy allows.
                RequestGetOwnTargetGalleryJuncs();
            }
        }

        /// <summary>
        /// Counts pull runs that are currently processing junctions. It is read and written only
        /// through Volatile and Interlocked because the pull runs off the UI thread.
        /// </summary>
        private int _juncFormationDepth;
        public bool IsFormingJunctions => Volatile.Read(ref _juncFormationDepth) > 0;

        /// <summary>
        /// Requests, in one call, the junctions of every gallery that is in the cloud, ready and
        /// not deleted, with the current gallery first. The response is then reconciled per
        /// gallery: duplicates are dropped, junctions the server no longer lists are removed,
        /// missing ones are added, and changed ones are updated.
        /// </summary>
        private async Task ProcessGetOwnTargetGalleryJuncsListAsync(UpdateRequest request, CancellationToken token)
        {
            if (IsLoadingCreatingTarget) return;

            if (string.IsNullOrEmpty(_auth.UserId)) return;

            int currentGalleryId = CurrentParent?.LocalId ?? -1;

            // OrderByDescending on a bool puts true first, so the current gallery heads the list.
            var requestedGalleries = _galleryService.GalleryRepository.GetAll()
                .Where(x => x.IsCloudObjectExist && !x.NotReadyToUse && !x.Deleted)
                .OrderByDescending(x => x.LocalId == currentGalleryId)
                .ToList();
            if (requestedGalleries.Count == 0) return;

            var postData = new GetOwnFaceSwapTargetGalleryJuncsRequest()
            {
                GalleryCloudIds = requestedGalleries.Select(x => x.CloudId!).ToList()
            };

            // sw times only the server round trip and swProc only the local processing. Both
            // values go into the trace line below.
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var response = await this._apiClientService.SendPostRequest<GetOwnFaceSwapTargetGalleryJuncsRequest, GetOwnFaceSwapTargetGalleryJuncsResponse>("faceswap/getowntargetgalleries", postData, 60);
            sw.Stop();

            if (!response.Success || response.FaceSwapTargetGalleryJuncs == null)
                return;

            // The depth rises only after a usable response. The finally block lowers it even when
            // processing throws.
            Interlocked.Increment(ref _juncFormationDepth);
            try
            {
                var swProc = System.Diagnostics.Stopwatch.StartNew();
                bool anyJunctionChange = false;

                // The first target seen for each cloud id wins. Stubs inserted later in this run
                // are added to this map, so later galleries reuse them instead of inserting again.
                var localTargetsByCloudId = new Dictionary<string, FaceSwapTargetLocalEntity>();
                foreach (var target in _targetRepository.GetAll())
                {
                    if (!string.IsNullOrEmpty(target.CloudId) && !localTargetsByCloudId.ContainsKey(target.CloudId!))
                        localTargetsByCloudId[target.CloudId!] = target;
                }

                foreach (var gallery in requestedGalleries)
                {
                    // Server junctions are matched to a gallery by its CloudId. Their target cloud
                    // ids decide which local cloud junctions are stale.
                    var dtoJuncs = response.FaceSwapTargetGalleryJuncs.Where(x => gallery.CloudId!.Equals(x.GalleryCloudId)).ToList();
                    var newTargetIds = dtoJuncs.Select(x => x.TargetCloudId).ToList();

                    var localJuncs = _junctionRepository.GetListByGalleryLocalId(gallery.LocalId);

                    var juncsToKeep = new List<FaceSwapTargetGalleryJunctionLocalEntity>();
                    // When several local junctions link the same target, the kept one is the
                    // lowest LocalId that has a cloud id, or else the lowest LocalId. The others
                    // are deleted outright. For example, junctions 12 (no cloud id), 15 and 18
                    // keep 15 and delete 12 and 18.
                    foreach (var group in localJuncs.GroupBy(x => x.TargetLocalId))
                    {
                        var juncGroup = group.ToList();
                        if (juncGroup.Count == 1)
                        {
                            juncsToKeep.Add(juncGroup[0]);
                            continue;
                        }

                        var keeper = juncGroup
                            .Where(j => !string.IsNullOrEmpty(j.CloudId))
                            .OrderBy(j => j.LocalId)
                            .FirstOrDefault()
                            ?? juncGroup.OrderBy(j => j.LocalId).First();

                        juncsToKeep.Add(keeper);

                        foreach (var junc in juncGroup.Where(j => j.LocalId != keeper.LocalId))
                        {
                            _junctionRepository.Delete(junc);
                            anyJunctionChange = true;
                        }
                    }
                    localJuncs = juncsToKeep;

                    var localJuncsByTargetId = new Dictionary<int, FaceSwapTargetGalleryJunctionLocalEntity>();
                    foreach (var junc in localJuncs)
                    {
                        if (!localJuncsByTargetId.ContainsKey(junc.TargetLocalId))
                            localJuncsByTargetId[junc.TargetLocalId] = junc;
                    }

                    // When the server lists no junctions for a gallery, nothing further is done
                    // for it, whether or not local cloud junctions exist.
                    if (dtoJuncs.Count == 0)
                    {
                        if (!localJuncs.Any(x => x.IsCloudObjectExist)) continue;
                    }
                    else
                    {
                        // Only junctions that exist in the cloud, and whose target has a cloud id
                        // absent from the server list, are removed. DeleteTargetFromGallery runs
                        // on its own task, so these removals may finish after this pull does.
                        var junctionsToRemove = localJuncs
                             .Where(x => x.IsCloudObjectExist && x.IsTargetCloudIdExist && !newTargetIds.Contains(x.TargetCloudId!))
                             .ToList();

                        var removeCount = junctionsToRemove.Count;
                        foreach (var junc in junctionsToRemove)
                        {
                            DeleteTargetFromGallery(junc.TargetLocalId, gallery.LocalId);
                            anyJunctionChange = true;
                        }

                        foreach (var dto in dtoJuncs)
                        {
                            localTargetsByCloudId.TryGetValue(dto.TargetCloudId, out var localTarget);
                            if (localTarget == null)
                            {
                                // A target the server knows but this client does not gets a Synced
                                // stub marked not ready. It is linked at the server's SortOrder so
                                // the gallery already shows the slot as pending.
                                var stub = new FaceSwapTargetLocalEntity { CurrentSyncStatus = SyncStatus.Synced, CloudId = dto.TargetCloudId, NotReadyToUse = true };
                                _targetRepository.Insert(stub);
                                if (!string.IsNullOrEmpty(stub.CloudId))
                                    localTargetsByCloudId[stub.CloudId!] = stub;
                                AddTargetToGallery(stub, gallery, dto.SortOrder, skipResort: true, skipExistsCheck: true);
                                anyJunctionChange = true;
                                continue;
                            }

                            localJuncsByTargetId.TryGetValue(localTarget.LocalId, out var localJunc);
                            if (localJunc == null)
                            {
                                AddTargetToGallery(localTarget, gallery, dto.SortOrder, skipResort: true, skipExistsCheck: true);
                                anyJunctionChange = true;
                                continue;
                            }

                            // Both times are converted to UTC before comparing. A newer local
                            // junction keeps its own values so that unsent edits are not
                            // overwritten.
                            bool localIsNewerThanServer = localJunc.UpdatedTime.ToUniversalTime() > dto.UpdatedTime.ToUniversalTime();
                            if (localIsNewerThanServer)
                                continue;

                            // Null face-index lists are compared as empty lists, so null on one
                            // side and an empty list on the other count as equal.
                            bool differences = localJunc.SortOrder != dto.SortOrder || localJunc.Name != dto.Name || !(localJunc.DisabledFaceIndexes ?? []).SequenceEqual(dto.DisabledFaceIndexes ?? []);
                            if (differences)
                            {
                                localJunc.SortOrder = dto.SortOrder;
                                localJunc.Name = dto.Name;
                                localJunc.DisabledFaceIndexes = dto.DisabledFaceIndexes;
                                _junctionRepository.Update(localJunc, false);
                                // After the server values are saved, the junction is marked as
                                // pulled.
                                _junctionRepository.MarkAsPulled(localJunc);
                                anyJunctionChange = true;
                            }
                        }
                    }
                }

                System.Diagnostics.Trace.WriteLine($"[FSJTIME] junc-pull serverMs={sw.ElapsedMilliseconds} procMs={swProc.ElapsedMilliseconds} galleries={requestedGalleries.Count} juncs={response.FaceSwapTargetGalleryJuncs.Count} changed={anyJunctionChange}");
                // Refreshes run only when something changed, which spares the UI a rebuild after a
                // pull that matched the local data.
                if (anyJunctionChange)
                {
                    RequestUpdateCurrentTargetsList();
                    _galleryService.RequestUpdateCurrentGalleryList();
                    _galleryService.RequestUpdateAllGalleries();
                }

                // Galleries that became eligible while the request was in flight are caught by
                // another pull. For example, 3 galleries requested with 4 now eligible queues one
                // more request.
                var totalGalleries = _galleryService.GalleryRepository.GetAll()
                    .Count(x => x.IsCloudObjectExist && !x.NotReadyToUse && !x.Deleted);
                if (totalGalleries > requestedGalleries.Count)
                    RequestGetOwnTargetGalleryJuncs();
            }
            finally
            {
                Interlocked.Decrement(ref _juncFormationDepth);
            }
        }

        /// <summary>
        /// The junction pull passes skipExistsCheck because it has already checked its own map, and
        /// skipResort to keep the server's SortOrder values. When the insert fails, the target
        /// itself goes through DeleteFaceSwapTarget.
        /// </summary>
        private void AddTargetToGallery(FaceSwapTargetLocalEntity faceSwapTarget, FaceSwapGalleryLocalEntity gallery, int sortOrder = -1, bool skipResort = false, bool skipExistsCheck = false)
        {
            if (!skipExistsCheck)
            {
                var faceSwapTargetGallery = _junctionRepository.GetByTargetGalleryLocalId(faceSwapTarget.LocalId, gallery.LocalId);
                if (faceSwapTargetGallery != null) return;
            }

            var targetGallery = new FaceSwapTargetGalleryJunctionLocalEntity()
            {
                GalleryLocalId = gallery.LocalId,
                GalleryCloudId = gallery.CloudId,
                TargetLocalId = faceSwapTarget.LocalId,
                TargetCloudId = faceSwapTarget.CloudId,
                SortOrder = sortOrder,
                Name = string.Empty
            };

            if (!_junctionRepository.Insert(targetGallery).Success)
            {
                DeleteFaceSwapTarget(faceSwapTarget);
                return;
            }

            if (!skipResort)
                SortTargetsOfGalleryAndGiveNewSortOrderId(gallery.LocalId);

            targetGallery.TargetSyncCompleted += (s, _) => _junctionRepository.Update((FaceSwapTargetGalleryJunctionLocalEntity)s, false);
            targetGallery.GallerySyncCompleted += (s, _) => _junctionRepository.Update((FaceSwapTargetGalleryJunctionLocalEntity)s, false);
            targetGallery.AttachTargetSyncHandler(faceSwapTarget);
            targetGallery.AttachGallerySyncHandler(gallery);
        }

        /// <summary>
        /// Downloads the target's staged image, and promotes the target once the image is stored
        /// locally. With nothing staged it is promoted at once. If the image import fails, the
        /// target is marked Synced and keeps its staging data.
        /// </summary>
        internal async Task RunPullTargetImageAsync(FaceSwapTargetLocalEntity entity)
        {
            var mediasToCheck = GetTargetEntityStagingMedias(entity);
            if (mediasToCheck.Count == 0)
            {
                AtomicTargetSwap(entity.LocalId);
                return;
            }

            foreach (var media in mediasToCheck)
            {
                if (media.MediaType == MediaType.Image)
                {
                    var imageResult = await _imageService.ImportFromCloudByCloudIdAsync(media.CloudId!, false);

                    if (!imageResult.Success)
                    {
                        entity.CurrentSyncStatus = SyncStatus.Synced;
                        _targetRepository.Update(entity);
                        return;
                    }

                    int pullEntityLocalId = entity.LocalId;
                    // Passes the entity's id rather than the entity, so the completion check
                    // reloads the current row.
                    _pullMediaSync.AttachPullHandler(imageResult.Image!, pullEntityLocalId, MediaType.Image,
                        isDownloaded: img => !string.IsNullOrEmpty(((ImageLocalEntity)img).LocalPath),
                        onDownloadComplete: () => CheckTargetMediasPulled(pullEntityLocalId));
                }
            }
        }

        /// <summary>
        /// Promotes the target only when every staged image exists locally with a file path. If any
        /// check fails, nothing changes and a later completion can retry the check.
        /// </summary>
        private void CheckTargetMediasPulled(int entityLocalId)
        {
            var entity = _targetRepository.GetById(entityLocalId);
            if (entity == null) return;

            var mediasToCheck = GetTargetEntityStagingMedias(entity);
            bool allMediasPulled = true;

            foreach (var media in mediasToCheck)
            {
                if (string.IsNullOrEmpty(media.CloudId)) continue;
                if (media.MediaType == MediaType.Image)
                {
                    var imageResult = _imageService.Repository.GetByCloudId(media.CloudId!);
                    if (!imageResult.Success) { allMediasPulled = false; break; }
                    if (string.IsNullOrEmpty(imageResult.ResponseObject!.LocalPath)) { allMediasPulled = false; break; }
                }
            }

            if (allMediasPulled)
            {
                AtomicTargetSwap(entity.LocalId);
                _targetRepository.MarkAsPulled(entity);
            }
        }

        /// <summary>
        /// The result holds at most one entry, the staged image, because that is the only medium a
        /// target stages here.
        /// </summary>
        private List<MediaInfoDtoModel> GetTargetEntityStagingMedias(FaceSwapTargetLocalEntity entity)
        {
            var list = new List<MediaInfoDtoModel>();
            if (!string.IsNullOrEmpty(entity?.StagingSettings?.ImageCloudId))
                list.Add(new MediaInfoDtoModel { CloudId = entity.StagingSettings.ImageCloudId, IsToggled = true, MediaType = MediaType.Image });
            return list;
        }

        /// <summary>
        /// Reloads the row by id under _lockObject and copies the staging settings into the current
        /// ones. It then points the target at the local image and takes that image's ratio when its
        /// dimensions are positive. Finally it clears the staging data, marks the target Synced and
        /// ready, saves it and marks it as pulled. A second call finds StagingSettings null and
        /// returns.
        /// </summary>
        private void AtomicTargetSwap(int entityLocalId)
        {
            lock (_lockObject)
            {
                var entity = _targetRepository.GetById(entityLocalId);
                if (entity == null) return;
                if (entity.StagingSettings == null) return;

                entity.UpdateCurrentParameters(entity.StagingSettings);

                if (!string.IsNullOrEmpty(entity?.StagingSettings?.ImageCloudId))
                {
                    var imageEntity = _imageService.Repository.GetByCloudId(entity.StagingSettings.ImageCloudId).ResponseObject!;
                    entity.ImageLocalId = imageEntity.LocalId;
                    if (imageEntity.Width > 0 && imageEntity.Height > 0)
                        entity.AspectRatio = imageEntity.AspectRatio;
                }

                entity.StagingSettings = null;
                entity.CurrentSyncStatus = SyncStatus.Synced;
                entity.NotReadyToUse = false;
                _targetRepository.Update(entity);
                _targetRepository.MarkAsPulled(entity);
            }
            // Passes the promoted target's id as the forced item of the current gallery's refresh.
            RequestUpdateCurrentTargetsList(entityLocalId);
        }

        /// <summary>
        /// Only targets without an image cloud id need work here. The id is copied from an image
        /// that is already uploaded. Otherwise a push handler fills it in after the upload, unless
        /// ImageSyncAttached says one is already attached.
        /// </summary>
        internal FaceSwapTargetLocalEntity CheckImageSyncStatus(FaceSwapTargetLocalEntity target)
        {
            if (target.ImageCloudId == null)
            {
                var image = _imageService.Repository.GetById(target.ImageLocalId);
                if (image == null) return target;
                if (image.IsCloudObjectExist)
                {
                    target.ImageCloudId = image.CloudId;
                    _targetRepository.Update(target, false);
                    return target;
                }
                if (!target.ImageSyncAttached)
                {
                    int targetLocalId = target.LocalId;
                    _pushMediaSync.AttachPushHandler(image, targetLocalId, MediaType.Image, (cloudId) =>
                    {
                        var reloaded = _targetRepository.GetById(targetLocalId);
                        if (reloaded != null && reloaded.ImageLocalId == image.LocalId)
                        {
                            reloaded.ImageCloudId = cloudId;
                            _targetRepository.Update(reloaded, false);
                        }
                    });
                }
            }
            return target;
        }

        /// <summary>
        /// The target is deleted before the event is raised. The event fires only if the target's
        /// image row still exists.
        /// </summary>
        internal void FaceSwapTargetGenerateFailed(FaceSwapTargetLocalEntity target, FaceSwapResultCode resultCode)
        {
            DeleteFaceSwapTarget(target);
            var image = _imageService.Repository.GetById(target.ImageLocalId);
            if (image != null)
                TargetGenerationFailed?.Invoke(this, new TargetGenerationFailedArg(image, resultCode));
        }

        /// <summary>
        /// The junctions are ordered by SortOrder before their target ids are looked up in the
        /// repository.
        /// </summary>
        public List<FaceSwapTargetLocalEntity> GetTargetsOfGallery(FaceSwapGalleryLocalEntity gallery)
        {
            var juncs = _junctionRepository.GetListByGalleryLocalId(gallery.LocalId)
                .OrderBy(x => x.SortOrder).ToList();
            if (juncs.Count == 0)
                return [];

            var targetLocalIds = juncs.Select(j => j.TargetLocalId).ToList();
            return _targetRepository.GetByLocalIds(targetLocalIds).ToList();
        }

        public event EventHandler? TargetsOfCurrentGalleryChanged;
        public event EventHandler<TargetGenerationFailedArg>? TargetGenerationFailed;
        public event EventHandler<TargetGeneratedArg>? TargetGenerated;

        /// <summary>
        /// The list is built off the UI thread and then swapped in on the dispatcher. Only targets
        /// linked by at least one non-deleted junction, and whose image loads, are included.
        /// </summary>
        private void LoadAllTargetsFromRepository()
        {
            var targets = _targetRepository.GetAll();
            var junctionsWithValidTarget = new HashSet<int>(_junctionRepository.GetAllNonDeleted().Select(j => j.TargetLocalId));

            var vms = new List<IGalleryItemBase>();
            foreach (var item in targets)
            {
                if (!junctionsWithValidTarget.Contains(item.LocalId)) continue;          
                var imageResponse = _imageService.GetByLocalId(item.ImageLocalId);
                if (imageResponse.Success)
                    vms.Add(new FaceSwapTargetLibraryViewModel(item, (ImageLocalEntity)imageResponse.ResponseObject!));
            }

            _uiDispatcher.InvokeAsync(() =>
            {
                AllTargets.Clear();
                foreach (var vm in vms)
                    AllTargets.Add(vm);
            });
        }

        /// <summary>
        /// The duplicate check runs inside the dispatcher call, so two sync completions in quick
        /// succession add the target only once. New entries go to the front.
        /// </summary>
        private void AddToAllTargets(FaceSwapTargetLocalEntity target)
        {
            var imageResponse = _imageService.GetByLocalId(target.ImageLocalId);
            if (!imageResponse.Success) return;

            var vm = new FaceSwapTargetLibraryViewModel(target, (ImageLocalEntity)imageResponse.ResponseObject!);

            _uiDispatcher.InvokeAsync(() =>
            {
                
                if (AllTargets.Any(x => x is not null && x.LocalId == target.LocalId)) 
                    return;

                AllTargets.Insert(0, vm);
            });
        }
        /// <summary>
        /// Orphans are non-deleted targets with no non-deleted junction, newest LocalId first. The
        /// name comes from the image file name without extension, else from the target's name. The
        /// ratio is the target's if positive, else the image's, else 1.0. For example, 5 orphans
        /// with one not ready and one missing its image give 3 items and a PendingCount of 2. Any
        /// exception is logged and an empty snapshot returned.
        /// </summary>
        public UnusedTargetsSnapshot GetUnusedTargetsSnapshot()
        {
            var empty = new UnusedTargetsSnapshot([], 0);
            try
            {
                var targetsWithJunction = new HashSet<int>(
                    _junctionRepository.GetAllNonDeleted().Select(j => j.TargetLocalId));

                var orphans = _targetRepository.GetAll()
                    .Where(t => t != null && !t.Deleted && !targetsWithJunction.Contains(t.LocalId))
                    .OrderByDescending(t => t.LocalId)
                    .ToList();

                if (orphans.Count == 0)
                    return empty;

                var ready = orphans
                    .Where(t => !t.NotReadyToUse && t.ImageLocalId > 0)
                    .ToList();
                int pending = orphans.Count - ready.Count;

                var imageLocalIds = ready.Select(t => t.ImageLocalId).Distinct().ToList();
                var images = _imageService.Repository.GetByLocalIds(imageLocalIds)
                    .Where(i => i != null && !i.Deleted && !string.IsNullOrEmpty(i.LocalPath))
                    .GroupBy(i => i.LocalId)
                    .Select(g => g.First())
                    .ToDictionary(i => i.LocalId);

                var items = new List<UnusedTargetItem>(ready.Count);
                foreach (var target in ready)
                {
                    if (!images.TryGetValue(target.ImageLocalId, out var img))
                    {
                        pending++;
                        continue;
                    }

                    string? name = Path.GetFileNameWithoutExtension(img.FileName ?? string.Empty);
                    if (string.IsNullOrWhiteSpace(name))
                        name = target.Name ?? string.Empty;

                    double ar = target.AspectRatio > 0 ? target.AspectRatio : img.AspectRatio;
                    items.Add(new UnusedTargetItem(target.LocalId, target.ImageLocalId, name, ar > 0 ? ar : 1.0));
                }

                return new UnusedTargetsSnapshot(items, pending);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "GetUnusedTargetsSnapshot failed");
                return empty;
            }
        }

        /// <summary>
        /// Returns an empty set for a gallery id of 0 or less.
        /// </summary>
        public HashSet<int> GetTargetLocalIdsOfGallery(int galleryLocalId)
        {
            if (galleryLocalId <= 0) return [];
            return new HashSet<int>(_junctionRepository
                .GetListByGalleryLocalId(galleryLocalId)
                .Where(j => j.TargetLocalId > 0)
                .Select(j => j.TargetLocalId));
        }

        /// <summary>
        /// Skips missing, deleted or already-linked targets, and returns how many junctions were
        /// added. The new junctions get negative sort orders -(count - i): three requests get -3,
        /// -2 and -1. That places them ahead of existing entries in request order before the resort
        /// renumbers them. Refreshes run only if something was added.
        /// </summary>
        public int AttachExistingTargetsToGallery(IReadOnlyList<AttachTargetRequest> requests, int galleryLocalId)
        {
            if (requests == null || requests.Count == 0 || galleryLocalId <= 0) return 0;

            var gallery = _galleryService.GalleryRepository.GetById(galleryLocalId);
            if (gallery == null) return 0;

            int added = 0;
            for (int i = 0; i < requests.Count; i++)
            {
                var req = requests[i];
                var target = _targetRepository.GetById(req.TargetLocalId);
                if (target == null || target.Deleted) continue;
                if (_junctionRepository.GetByTargetGalleryLocalId(target.LocalId, galleryLocalId) != null) continue;

                if (AttachTargetJunction(target, gallery, req.Name, sortOrder: -(requests.Count - i)))
                    added++;
            }

            if (added > 0)
            {
                SortTargetsOfGalleryAndGiveNewSortOrderId(galleryLocalId);
                RequestUpdateTargetsList(galleryLocalId);
                _galleryService.RequestUpdateCurrentGalleryList();
                _galleryService.RequestUpdateAllGalleries();
            }
            return added;
        }

        /// <summary>
        /// The junction starts LocalOnly with both timestamps set to now. Sync handlers are
        /// attached only after a successful insert, so a failed insert leaves nothing subscribed.
        /// </summary>
        private bool AttachTargetJunction(FaceSwapTargetLocalEntity target, FaceSwapGalleryLocalEntity gallery, string name, int sortOrder)
        {
            var targetGallery = new FaceSwapTargetGalleryJunctionLocalEntity
            {
                GalleryLocalId = gallery.LocalId,
                GalleryCloudId = gallery.CloudId,
                TargetLocalId = target.LocalId,
                TargetCloudId = target.CloudId,
                SortOrder = sortOrder,
                Name = name ?? string.Empty,
                CurrentSyncStatus = SyncStatus.LocalOnly,
                GeneratedTime = DateTime.UtcNow,
                UpdatedTime = DateTime.UtcNow
            };

            var insertResponse = _junctionRepository.Insert(targetGallery);
            if (insertResponse == null || !insertResponse.Success || insertResponse.ResponseObject == null) return false;

            var newJunc = insertResponse.ResponseObject;
            newJunc.TargetSyncCompleted += (s, _) => _junctionRepository.Update((FaceSwapTargetGalleryJunctionLocalEntity)s, false);
            newJunc.GallerySyncCompleted += (s, _) => _junctionRepository.Update((FaceSwapTargetGalleryJunctionLocalEntity)s, false);
            newJunc.AttachTargetSyncHandler(target);
            newJunc.AttachGallerySyncHandler(gallery);
            return true;
        }

        public FaceSwapTargetRepository TargetRepository => _targetRepository;
        public FaceSwapTargetGalleryJunctionRepository TargetGalleryJunctionRepository => _junctionRepository;
        /// <summary>
        /// Every target built from the deleted image gets a delete request. Their junctions are not
        /// touched here.
        /// </summary>
        public void OnImageRemoteDeleted(string imageCloudId)
        {
            if (string.IsNullOrEmpty(imageCloudId)) return;

            var targets = _targetRepository.GetAllByImageCloudId(imageCloudId);
            if (targets.Count == 0) return;

            foreach (var target in targets)
                _targetRepository.DeleteRequest(target);
        }

        /// <summary>
        /// Returns at once while a background loop drops pending requests from every coalescer.
        /// Once none is processing, the loop empties the cached collections and both media handlers
        /// and stops. Otherwise it waits about 200 ms and tries again, and an exception only starts
        /// the next pass.
        /// </summary>
        public void ClearService()
        {
            Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        foreach (var item in _allCoalescers)
                            item.ClearPending();

                        if (!_allCoalescers.Exists(x => x.IsProcessing))
                        {
                            await ClearAllCachedCollectionsAsync();
                            _pushMediaSync.Clear();
                            _pullMediaSync.Clear();
                            break;
                        }

                        await Task.Yield();
                        await Task.Delay(200);
                    }
                    catch { }
                }
            });
        }
    }
}
