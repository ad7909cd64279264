/*
 * Backs the Blazor face-swap page. It exposes the gallery and target services' collections for
 * binding and drives the page's popups (new gallery, add images, edit, delete, restore defaults)
 * through plain flags and step strings. Commands such as SaveNewGallery or AddSelectedImagesAsync
 * call the two services. The services' change events come back through handlers that re-raise
 * property notifications and keep the selected gallery in step. Selection is usually requested
 * from the gallery service and mirrored into SelectedGallery when its current-gallery event
 * arrives, with a pending id bridging the gap after a save. Event subscriptions made in the
 * constructor stay until Dispose is called.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalriVio.Client.FaceSwapLibrary.Models;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.FaceSwapLibrary.Models.ViewModels;
using GalriVio.Client.FaceSwapLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;

namespace GalriVio.Client.FaceSwapLibrary.UI.MAUI.Blazor.ViewModels
{
    /// <summary>
    /// Keeps no gallery or target lists of its own: Galleries, AllGalleries and Cards return the
    /// services' collections, so changes the services make show up here directly.
    /// </summary>
    public class AiFaceSwapViewModel : ObservableObject, IDisposable
    {
        private readonly FaceSwapGalleryService _galleryService;
        private readonly FaceSwapTargetService _targetService;
        private readonly ISettingsService _settingsService;
        private readonly IAppTelemetry _telemetry;
        private readonly IUiDispatcher _uiDispatcher;
        /// <summary>
        /// Mirror of the service's current gallery; set from OnCurrentGalleryChanged and, after a
        /// delete, from DeleteSelectedGallery.
        /// </summary>
        private GalriVio.Client.FaceSwapLibrary.Models.ViewModels.FaceSwapGalleryCurrentViewModel? _selectedGallery;

        // ── Default-gallery restore state ─────────────────────────────────────
        private bool _isRestoringDefault;
        /// <summary>
        /// Server image count during a restore; zero means idle and blanks RestoreProgressText.
        /// </summary>
        private int _restoreExpectedCount;
        /// <summary>Hide the restore overlay.</summary>
        public void DismissRestoreOverlay()
        {
            // Only clears the flag; a running RestoreDefaultGalleryAsync keeps polling and clears
            // it again in its finally block.
            IsRestoringDefault = false;
        }


        // ── In-page popup visibility ──────────────────────────────────────────
        private bool _showRestoreConfirm;
        /// <summary>
        /// Each flag in this group backs the bindable property of the same name and is set by the
        /// matching Open/Close methods.
        /// </summary>
        private bool _showNewGalleryModal;
        private bool _newGalleryNameError;
        private bool _showAddImagesModal;
        /// <summary>
        /// Gallery opened for browsing inside the add-images popup; null means no gallery is being
        /// browsed.
        /// </summary>
        private GalriVio.Client.FaceSwapLibrary.Models.ViewModels.FaceSwapGalleryPopupViewModel? _browseGallery;
        private bool _addImagesForNewGallery;
        private bool _showEditGalleryModal;
        private bool _editGalleryNameError;
        /// <summary>
        /// True while SaveEditGallery is writing changes.
        /// </summary>
        private bool _editSaving;
        private bool _showDeleteConfirmModal;
        private bool _showExistingDeleteConfirm;

        // ── Post-save gallery selection pending ───────────────────────────────
        // Holds the id of a gallery that was just created/added and needs to be
        // made the current selection as soon as it appears in Galleries.
        private int _pendingSelectGalleryLocalId = -1;

        // ── New-gallery modal state ───────────────────────────────────────────
        private string _newGalleryStep = "choose"; // "choose" | "upload" | "existing"
        /// <summary>
        /// Name typed in the new-gallery modal; it is trimmed only when the gallery is created.
        /// </summary>
        private string _newGalleryName = "";
        /// <summary>
        /// Local images chosen for upload; whenever it changes, a new list is assigned through the
        /// property so bindings see a new reference.
        /// </summary>
        private List<PendingImage> _newGalleryPendingImages = new();
        /// <summary>
        /// Library targets staged for the new gallery by AddSelectedImagesAsync; they are attached
        /// only after the gallery exists.
        /// </summary>
        private List<PendingLibraryTarget> _newGalleryPendingTargets = new();
        private string _newGalleryCoverUrl = "";
        /// <summary>
        /// LocalIds of galleries ticked on the "existing" step; used both to add them to the
        /// current event and to delete them.
        /// </summary>
        private readonly HashSet<int> _selectedExistingIds = new();

        // ── Add-images modal state ────────────────────────────────────────────
        private string _addImagesStep = "choose"; // "choose" | "own" | "generated"
        private string _addImagesTab = "galleries"; // "galleries" | "own" | "generated"
        /// <summary>
        /// Current picks in the add-images popup, keyed by TargetLocalId so each target can be
        /// picked at most once.
        /// </summary>
        private readonly Dictionary<int, PendingLibraryTarget> _selectedLibraryTargets = new();
        /// <summary>
        /// TargetLocalIds already in the selected gallery, read by IsTargetAlreadyAdded; it is
        /// reassigned, never mutated, by RefreshAddedTargetIds and OpenAddImagesModalForNewGallery.
        /// </summary>
        private HashSet<int> _addedTargetIds = new();

        // ── Edit gallery state ────────────────────────────────────────────────
        private string _editGalleryName = "";
        /// <summary>
        /// Cover URL shown in the edit modal; changing it through the property sets
        /// EditCoverChanged.
        /// </summary>
        private string _editGalleryCoverUrl = "";

        // ── Pending local-image uploads ───────────────────────────────────────
        private readonly ObservableCollection<PendingUpload> _pendingUploads = new();

        // ── Subscription list for card property changes ───────────────────────
        private readonly List<FaceSwapTargetViewModel> _subscribedCards = new();

        /// <summary>
        /// Subscribes to six service events; Dispose removes the same six, so an instance that is
        /// not disposed stays reachable from the services through these handlers.
        /// </summary>
        public AiFaceSwapViewModel(
            FaceSwapGalleryService galleryService,
            FaceSwapTargetService targetService,
            ISettingsService settingsService,
            IAppTelemetry telemetry,
            IUiDispatcher uiDispatcher)
        {
            _galleryService = galleryService;
            _targetService = targetService;
            _settingsService = settingsService;
            _telemetry = telemetry;
            _uiDispatcher = uiDispatcher;

            _galleryService.GalleriesOfCurrentEventChanged += OnGalleriesChanged;
            _galleryService.CurrentGalleryChanged += OnCurrentGalleryChanged;
            _targetService.TargetsOfCurrentGalleryChanged += OnTargetsChanged;
            _targetService.TargetGenerationFailed += OnTargetGenerationFailed;
            _targetService.TargetGenerated += OnTargetGenerated;
            _settingsService.AnyValueChanged += OnSettingChanged;
        }

        // ── BindableProperties ────────────────────────────────────────────────

        public ObservableCollection<GalriVio.Client.FaceSwapLibrary.Models.ViewModels.FaceSwapGalleryCurrentViewModel> Galleries
            => _galleryService.GalleriesOfCurrentEvent;

        /// <summary>
        /// Read straight from the service; bindings learn of changes only when OnGalleriesChanged
        /// raises notifications for them.
        /// </summary>
        public int PendingGalleryCount => _galleryService.PendingGalleryCount;
        public int TotalGalleryCount => _galleryService.TotalGalleryCount;

        public ObservableCollection<GalriVio.Client.FaceSwapLibrary.Models.ViewModels.FaceSwapGalleryPopupViewModel> AllGalleries
            => _galleryService.GalleriesAll;

        public GalriVio.Client.FaceSwapLibrary.Models.ViewModels.FaceSwapGalleryCurrentViewModel? SelectedGallery
        {
            get => _selectedGallery;
            set
            {
                // SetProperty returns true only when the reference changes, so the three derived
                // properties are notified once per real change.
                if (SetProperty(ref _selectedGallery, value))
                {
                    OnPropertyChanged(nameof(SelectedGalleryName));
                    OnPropertyChanged(nameof(HasSelectedGallery));
                    OnPropertyChanged(nameof(SelectedGalleryIsDefault));
                }
            }
        }

        /// <summary>
        /// Empty string rather than null when nothing is selected, so it can be bound directly.
        /// </summary>
        public string SelectedGalleryName => SelectedGallery?.Title ?? "";
        public bool HasSelectedGallery => SelectedGallery != null;

        /// <summary>True when the standard "first" gallery (reset-able to defaults) is selected.</summary>
        public bool SelectedGalleryIsDefault => SelectedGallery?.GalleryEntity?.IsDefault == true;

        /// <summary>Show the restore overlay while a "Restore default images" restore is in flight.</summary>
        public bool IsRestoringDefault
        {
            get => _isRestoringDefault;
            set => SetProperty(ref _isRestoringDefault, value);
        }

        /// <summary>Server-side count the user just restored (for "x/total" progress). 0 = idle.</summary>
        public int RestoreExpectedCount
        {
            get => _restoreExpectedCount;
            // Re-announces RestoreProgressText, which is derived from this count and Cards: with
            // 25 cards and 20 expected the text is "20/20" because Math.Min clamps the loaded
            // count; at 0 the text is empty.
            private set { if (SetProperty(ref _restoreExpectedCount, value)) OnPropertyChanged(nameof(RestoreProgressText)); }
        }

        /// <summary>"loaded/total" progress text during a restore.</summary>
        public string RestoreProgressText
            => RestoreExpectedCount > 0
                ? $"{Math.Min(Cards?.Count ?? 0, RestoreExpectedCount)}/{RestoreExpectedCount}"
                : "";

        /// <summary>
        /// Set only through OpenRestoreConfirm, CloseRestoreConfirm or bindings;
        /// RestoreDefaultGalleryAsync does not clear it.
        /// </summary>
        public bool ShowRestoreConfirm
        {
            get => _showRestoreConfirm;
            set => SetProperty(ref _showRestoreConfirm, value);
        }

        /// <summary>Show the "Restore default images?" confirmation dialog.</summary>
        public void OpenRestoreConfirm() => ShowRestoreConfirm = true;

        /// <summary>Cancel the restore confirmation (Back button) without restoring.</summary>
        public void CloseRestoreConfirm() => ShowRestoreConfirm = false;

        /// <summary>
        /// "Restore default images" for the default gallery:
        /// 1. server reset → expected count = the server's image count for the gallery;
        /// 2. request the fresh rows;
        /// 3. wait until the local count matches the expected count, showing loaded/total.
        /// </summary>
        public async Task RestoreDefaultGalleryAsync()
        {
            var g = SelectedGallery?.GalleryEntity;
            // Only a default gallery that already has a CloudId can be reset on the server;
            // anything else returns before the overlay is shown.
            if (g == null || !g.IsDefault || string.IsNullOrEmpty(g.CloudId)) return;

            // Cleared first so RestoreProgressText stays empty until the server reports a count.
            RestoreExpectedCount = 0;
            IsRestoringDefault = true;
            try
            {
                // 1) reset on the server and get the expected image count.
                int expected = await _galleryService.RestoreDefaultGallery(g.CloudId);
                // A count of zero or less skips the pull and the wait; the finally block still
                // hides the overlay.
                if (expected > 0)
                {
                    // Published before the pull requests, so progress text is available as soon as
                    // rows start arriving.
                    RestoreExpectedCount = expected;

                    // 2) pull the gallery's targets and junctions, then refresh its list.
                    _targetService.RequestGetOwnTargets();
                    _targetService.RequestGetOwnTargetGalleryJuncs();
                    _targetService.RequestUpdateTargetsList(g.LocalId, -1, "RestoreDefaultGalleryAsync");

                    // 3) hold the overlay up until the gallery is verified complete.
                    await WaitForRestorePullAsync(expected);

                    // Telemetry compares the final card count with the expected count and flags a
                    // shortfall as stuck.
                    _telemetry.Log("faceswap_default_gallery_restored", new (string, object?)[]
                    {
                        ("gallery_local_id", g.LocalId),
                        ("expected_count", expected),
                        ("final_target_count", Cards?.Count ?? 0),
                        ("stuck", (Cards?.Count ?? 0) < expected)
                    });
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on success, on a zero count and on any exception absorbed by the empty
                // catch above, so the overlay flag and count are reset in every case that showed
                // the overlay.
                IsRestoringDefault = false;
                RestoreExpectedCount = 0;
            }
        }

        /// <summary>Wait until the loaded image count reaches the expected count (fast path) or settles
        /// for 30s with at least one image (slow images). A 120s cap guarantees slow/zero images never
        /// hang the UI.</summary>
        private async Task WaitForRestorePullAsync(int expected)
        {
            const int PollMs = 300;
            const int StableMsGiveUp = 30000;
            const int MaxRestoreWaitMs = 120000;
            // Counts poll intervals rather than wall-clock time, so the cap is 400 polls of 300 ms
            // plus whatever time each pass takes.
            int waited = 0;
            // Starting at -1 makes the first reading count as a change, which raises
            // RestoreProgressText right away.
            int lastCount = -1;
            int stableMs = 0;

            while (waited < MaxRestoreWaitMs)
            {
                int count = Cards?.Count ?? 0;
                // Even when the count is already met, the loop polls for at least 1500 ms. Example
                // with expected 20: if Cards reaches 20 at 900 ms, polling continues until waited
                // is 1500, then stops.
                if (count >= expected && waited >= 1500) break;
                if (count == lastCount)
                {
                    stableMs += PollMs;
                    // After 100 unchanged polls (30000 ms) the wait ends if at least one card has
                    // loaded; a count stuck at 0 keeps waiting until the 120000 ms cap.
                    if (stableMs >= StableMsGiveUp && count > 0) break;
                }
                else
                {
                    lastCount = count;
                    stableMs = 0;
                    // Progress text is re-announced only when the count moves.
                    OnPropertyChanged(nameof(RestoreProgressText));
                }
                await Task.Delay(PollMs);
                waited += PollMs;
            }
        }

        /// <summary>
        /// The target service's collection for the current gallery; ReorderCardByIndex moves items
        /// in it directly.
        /// </summary>
        public ObservableCollection<GalriVio.Client.FaceSwapLibrary.Models.ViewModels.FaceSwapTargetViewModel> Cards
            => _targetService.TargetsOfCurrentGallery;

        public int PendingTargetCount => _targetService.PendingTargetCount;
        public int TotalTargetCount => _targetService.TotalTargetCount;

        public bool SurpriseEffect
        {
            // No backing field: each read goes to the settings store, and OnSettingChanged
            // re-announces the property when the key changes.
            get => _settingsService.GetValue<bool>("AiFaceSwapSurpriseActive");
            set
            {
                // The key string must match the one OnSettingChanged compares against.
                _settingsService.SaveSettingAsync("AiFaceSwapSurpriseActive", value);
                _telemetry.Log("surprise_effect_toggled", new (string, object?)[]
                {
                    ("tab", "faceswap"),
                    ("enabled", value)
                });
                OnPropertyChanged(nameof(SurpriseEffect));
            }
        }

        /// <summary>
        /// Re-announced from OnGalleriesChanged.
        /// </summary>
        public bool IsGalleryLoading => _galleryService.IsGalleryLoading;

        // ── New-gallery modal ─────────────────────────────────────────────────

        public bool ShowNewGalleryModal
        {
            get => _showNewGalleryModal;
            set => SetProperty(ref _showNewGalleryModal, value);
        }

        public string NewGalleryStep
        {
            get => _newGalleryStep;
            set => SetProperty(ref _newGalleryStep, value);
        }

        public string NewGalleryName
        {
            get => _newGalleryName;
            // Any edit to the name clears the validation error that SaveNewGallery sets.
            set { if (SetProperty(ref _newGalleryName, value)) NewGalleryNameError = false; }
        }

        public bool NewGalleryNameError
        {
            get => _newGalleryNameError;
            set => SetProperty(ref _newGalleryNameError, value);
        }

        public string NewGalleryCoverUrl
        {
            get => _newGalleryCoverUrl;
            set => SetProperty(ref _newGalleryCoverUrl, value);
        }

        public List<PendingImage> NewGalleryPendingImages
        {
            get => _newGalleryPendingImages;
            set => SetProperty(ref _newGalleryPendingImages, value);
        }

        public List<PendingLibraryTarget> NewGalleryPendingTargets
        {
            get => _newGalleryPendingTargets;
            // Private setter: staging changes only through AddSelectedImagesAsync,
            // RemoveNewGalleryPendingTarget and OpenNewGalleryModal.
            private set => SetProperty(ref _newGalleryPendingTargets, value);
        }

        public void RemoveNewGalleryPendingTarget(PendingLibraryTarget target)
        {
            if (target == null) return;
            // The item is removed from the backing list, then a copy is assigned; SetProperty
            // compares references, so the new list instance is what raises the change
            // notification.
            _newGalleryPendingTargets.Remove(target);
            NewGalleryPendingTargets = new List<PendingLibraryTarget>(_newGalleryPendingTargets);
        }

        /// <summary>
        /// Counts only selections not already in the current event, so ticking a gallery that is
        /// already added does not raise the count.
        /// </summary>
        public int SelectedExistingCount => AllGalleries.Count(g => !g.AddedToCurrentEvent && _selectedExistingIds.Contains(g.LocalId));
        /// <summary>
        /// Also excludes purchased packages and the default gallery, the same two exclusions
        /// DeleteSelectedExistingGalleriesAsync applies.
        /// </summary>
        public int SelectedDeletableExistingCount => AllGalleries.Count(g => !g.AddedToCurrentEvent && _selectedExistingIds.Contains(g.LocalId) && !g.IsPurchasedPackage && g.GalleryEntity?.IsDefault != true);

        // ── Add-images popup ──────────────────────────────────────────────────

        public bool ShowAddImagesModal
        {
            get => _showAddImagesModal;
            set => SetProperty(ref _showAddImagesModal, value);
        }

        public string AddImagesStep
        {
            get => _addImagesStep;
            set => SetProperty(ref _addImagesStep, value);
        }

        public string AddImagesTab
        {
            get => _addImagesTab;
            set => SetProperty(ref _addImagesTab, value);
        }

        public GalriVio.Client.FaceSwapLibrary.Models.ViewModels.FaceSwapGalleryPopupViewModel? BrowseGallery
        {
            get => _browseGallery;
            private set { if (SetProperty(ref _browseGallery, value)) OnPropertyChanged(nameof(BrowseGalleryTitle)); }
        }

        public string BrowseGalleryTitle => BrowseGallery?.Title ?? string.Empty;
        /// <summary>
        /// The dictionary raises no notifications, so every method that changes the picks announces
        /// this count by hand.
        /// </summary>
        public int SelectedImageCount => _selectedLibraryTargets.Count;

        /// <summary>
        /// True when the add-images popup was opened from the New Gallery modal's "existing" page
        /// (images should be staged as PendingLibraryTargets for the new gallery, not attached to
        /// the already-selected gallery).
        /// </summary>
        public bool AddImagesForNewGallery
        {
            get => _addImagesForNewGallery;
            private set => SetProperty(ref _addImagesForNewGallery, value);
        }

        /// <summary>
        /// Resets the popup for adding to the selected gallery and rebuilds the already-added set
        /// so those targets cannot be picked again.
        /// </summary>
        public void OpenAddImagesModal()
        {
            AddImagesForNewGallery = false;
            AddImagesStep = "choose";
            AddImagesTab = "galleries";
            BrowseGallery = null;
            _selectedLibraryTargets.Clear();
            OnPropertyChanged(nameof(SelectedImageCount));
            RefreshAddedTargetIds();
            // Requests a fresh gallery list before the popup opens.
            _galleryService.RequestUpdateAllGalleries();
            ShowAddImagesModal = true;
        }

        /// <summary>Open the add-images popup in "target the new gallery" mode (from New Gallery modal).</summary>
        public void OpenAddImagesModalForNewGallery()
        {
            // Seeds the picks with the targets already staged for the new gallery, so reopening
            // the popup shows them ticked and confirming again keeps them.
            AddImagesForNewGallery = true;
            AddImagesStep = "choose";
            AddImagesTab = "galleries";
            BrowseGallery = null;
            _selectedLibraryTargets.Clear();
            foreach (var pt in _newGalleryPendingTargets)
                _selectedLibraryTargets[pt.TargetLocalId] = pt;
            // Empty set: the new gallery has no targets yet, so nothing counts as already added.
            _addedTargetIds = new HashSet<int>();
            OnPropertyChanged(nameof(SelectedImageCount));
            _galleryService.RequestUpdateAllGalleries();
            ShowAddImagesModal = true;
        }

        public void CloseAddImagesModal()
        {
            // Picks are discarded on close; AddSelectedImagesAsync reads them before calling this.
            ShowAddImagesModal = false;
            BrowseGallery = null;
            _selectedLibraryTargets.Clear();
            OnPropertyChanged(nameof(SelectedImageCount));
            // Browsing requests lists for other galleries; this asks again for the current
            // gallery's list once the popup closes.
            _targetService.RequestUpdateCurrentTargetsList(caller: "CloseAddImagesModal");
        }

        public void SetAddImagesStep(string step) => AddImagesStep = step;

        public void SetAddImagesTab(string tab)
        {
            // Returning to the galleries tab rebuilds the already-added set so it reflects the
            // selected gallery at that moment.
            if (tab == "galleries")
                RefreshAddedTargetIds();
            AddImagesTab = tab;
        }

        public void OpenBrowseGallery(GalriVio.Client.FaceSwapLibrary.Models.ViewModels.FaceSwapGalleryPopupViewModel gallery)
        {
            // A null gallery is ignored; the already-added set is rebuilt before the browsed
            // gallery's target list is requested.
            if (gallery == null) return;
            RefreshAddedTargetIds();
            BrowseGallery = gallery;
            _targetService.RequestUpdateTargetsList(gallery.LocalId, caller: "OpenBrowseGallery");
        }

        public void CloseBrowseGallery() => BrowseGallery = null;

        /// <summary>Re-fetches the images list for the currently browsed gallery (no-op if none is browsed).</summary>
        public void RequestBrowseGalleryRefresh()
        {
            var bg = BrowseGallery;
            if (bg == null) return;
            _targetService.RequestUpdateTargetsList(bg.LocalId, caller: "RequestBrowseGalleryRefresh");
        }

        public ObservableCollection<GalriVio.Client.FaceSwapLibrary.Models.ViewModels.FaceSwapTargetViewModel> GetBrowseGalleryImages()
        {
            var bg = BrowseGallery;
            // With no browsed gallery a new empty collection is returned rather than null.
            if (bg == null) return new ObservableCollection<FaceSwapTargetViewModel>();
            return _targetService.GetTargetViewModelsOfGallery(bg.LocalId);
        }

        public GalriVio.Client.FaceSwapLibrary.Services.FaceSwapTargetService.UnusedTargetsSnapshot GetUnusedImagesSnapshot()
            => _targetService.GetUnusedTargetsSnapshot();

        /// <summary>True if the target already exists in the currently-selected gallery (so it can't be added again).</summary>
        public bool IsTargetAlreadyAdded(int targetLocalId)
            => !AddImagesForNewGallery && _addedTargetIds.Contains(targetLocalId);

        public bool IsImageSelected(int targetLocalId) => _selectedLibraryTargets.ContainsKey(targetLocalId);

        public void ToggleImageSelection(int targetLocalId, string name, int imageLocalId)
        {
            // Non-positive ids are ignored. Each call toggles, so a second call with the same id
            // removes the pick; a null name is stored as empty.
            if (targetLocalId <= 0) return;
            if (_selectedLibraryTargets.ContainsKey(targetLocalId))
                _selectedLibraryTargets.Remove(targetLocalId);
            else
                _selectedLibraryTargets[targetLocalId] = new PendingLibraryTarget
                {
                    TargetLocalId = targetLocalId,
                    ImageLocalId = imageLocalId,
                    Name = name ?? string.Empty
                };
            OnPropertyChanged(nameof(SelectedImageCount));
        }

        /// <summary>
        /// Adds every selected (not-already-added) library target to the currently selected
        /// gallery. Returns the number added.
        /// </summary>
        public async Task<int> AddSelectedImagesAsync()
        {
            // New-gallery mode only stages: the whole selection replaces the staged list, so a
            // target unticked in the popup leaves staging too. The return value is the number
            // staged, not attached.
            if (AddImagesForNewGallery)
            {
                // Stage as pending targets for the new gallery — applied when the gallery is saved.
                _newGalleryPendingTargets = _selectedLibraryTargets.Values.ToList();
                NewGalleryPendingTargets = new List<PendingLibraryTarget>(_newGalleryPendingTargets);
                var staged = _newGalleryPendingTargets.Count;
                CloseAddImagesModal();
                return staged;
            }

            int galleryLocalId = SelectedGallery?.LocalId ?? -1;
            // Needs a selected gallery with a positive LocalId and at least one pick; otherwise it
            // returns 0 and the popup stays open.
            if (galleryLocalId <= 0 || _selectedLibraryTargets.Count == 0) return 0;

            var requests = _selectedLibraryTargets.Values
                .Select(t => new FaceSwapTargetService.AttachTargetRequest(t.TargetLocalId, t.Name))
                .ToList();
            // Attaching runs on a thread-pool thread; its returned count is what gets logged and
            // returned.
            int added = await Task.Run(() => _targetService.AttachExistingTargetsToGallery(requests, galleryLocalId));

            _telemetry.Log("faceswap_targets_added_from_library", new (string, object?)[]
            {
                ("count", added)
            });

            // Picks are cleared and the already-added set rebuilt so it includes the targets just
            // attached.
            _selectedLibraryTargets.Clear();
            OnPropertyChanged(nameof(SelectedImageCount));
            RefreshAddedTargetIds();
            CloseAddImagesModal();
            return added;
        }

        private void RefreshAddedTargetIds()
        {
            // In new-gallery mode the set stays empty; otherwise it holds the selected gallery's
            // TargetLocalIds, or is empty when no gallery with a positive LocalId is selected.
            if (AddImagesForNewGallery)
            {
                _addedTargetIds = new HashSet<int>();
                return;
            }
            int galleryLocalId = SelectedGallery?.LocalId ?? -1;
            _addedTargetIds = galleryLocalId > 0
                ? _targetService.GetTargetLocalIdsOfGallery(galleryLocalId)
                : new HashSet<int>();
        }

        // ── Edit-gallery modal ────────────────────────────────────────────────

        public bool ShowEditGalleryModal
        {
            get => _showEditGalleryModal;
            set => SetProperty(ref _showEditGalleryModal, value);
        }

        public string EditGalleryName
        {
            get => _editGalleryName;
            set { if (SetProperty(ref _editGalleryName, value)) EditGalleryNameError = false; }
        }

        public bool EditGalleryNameError
        {
            get => _editGalleryNameError;
            set => SetProperty(ref _editGalleryNameError, value);
        }

        public string EditGalleryCoverUrl
        {
            get => _editGalleryCoverUrl;
            set
            {
                // Any change, including clearing it to empty, marks the cover as edited;
                // OpenEditGalleryModal resets the flag after pre-filling.
                if (SetProperty(ref _editGalleryCoverUrl, value))
                    EditCoverChanged = true;
            }
        }

        /// <summary>
        /// Tells SaveEditGallery whether to touch the cover at all.
        /// </summary>
        public bool EditCoverChanged { get; set; }

        public bool EditSaving
        {
            get => _editSaving;
            set => SetProperty(ref _editSaving, value);
        }

        // ── Delete-confirm modal ──────────────────────────────────────────────

        public bool ShowDeleteConfirmModal
        {
            get => _showDeleteConfirmModal;
            set => SetProperty(ref _showDeleteConfirmModal, value);
        }

        public bool ShowExistingDeleteConfirm
        {
            get => _showExistingDeleteConfirm;
            set => SetProperty(ref _showExistingDeleteConfirm, value);
        }

        public void OpenExistingDeleteConfirm()
        {
            // The dialog stays closed when none of the ticked galleries can be deleted.
            if (SelectedDeletableExistingCount == 0)
                return;

            ShowExistingDeleteConfirm = true;
        }

        public void CloseExistingDeleteConfirm()
        {
            ShowExistingDeleteConfirm = false;
        }

        // ── Generation failure event ──────────────────────────────────────────

        public event EventHandler<TargetGenerationFailedArg>? TargetGenerationFailedForUI;

        // ── Public methods ────────────────────────────────────────────────────

        public void SelectGallery(GalriVio.Client.FaceSwapLibrary.Models.ViewModels.FaceSwapGalleryCurrentViewModel gallery)
            => _galleryService.SetCurrentGallery(gallery.LocalId);

        /// <summary>
        /// Called on page mount to pull the current galleries/targets from the server
        /// and populate the local DB.
        /// </summary>
        public void LoadGalleries()
        {
            _galleryService.RequestGetOwnGalleries();
            _targetService.RequestGetOwnTargets();
            _targetService.RequestGetOwnTargetGalleryJuncs();
            _galleryService.RequestUpdateCurrentGalleryList();
            _galleryService.RequestUpdateAllGalleries();
        }

        // ── New-gallery modal methods ─────────────────────────────────────────

        public void OpenNewGalleryModal()
        {
            // Assigning the name also clears NewGalleryNameError through its setter, but only when
            // the name actually changes; the explicit reset below covers an already-empty name.
            NewGalleryName = "";
            NewGalleryStep = "choose";
            NewGalleryCoverUrl = "";
            NewGalleryNameError = false;
            // Fresh list instances, so nothing staged in an earlier session carries over.
            NewGalleryPendingImages = new List<PendingImage>();
            NewGalleryPendingTargets = new List<PendingLibraryTarget>();
            _selectedExistingIds.Clear();
            _galleryService.RequestUpdateAllGalleries();
            ShowNewGalleryModal = true;
        }

        public void CloseNewGalleryModal() => ShowNewGalleryModal = false;

        /// <summary>Navigate modal to step (keeps the name when going choose ⇄ upload).</summary>
        public void ShowNgStep(string step) => NewGalleryStep = step;

        public void ToggleExistingCollection(GalriVio.Client.FaceSwapLibrary.Models.ViewModels.FaceSwapGalleryPopupViewModel gallery)
        {
            if (_selectedExistingIds.Contains(gallery.LocalId))
                _selectedExistingIds.Remove(gallery.LocalId);
            else
                _selectedExistingIds.Add(gallery.LocalId);
            // Both counts are derived from the set, so both are re-announced.
            OnPropertyChanged(nameof(SelectedExistingCount));
            OnPropertyChanged(nameof(SelectedDeletableExistingCount));
        }

        public bool IsExistingSelected(int localId) => _selectedExistingIds.Contains(localId);

        /// <summary>Create a new gallery with name, cover URL and pending uploads. Returns true on success.</summary>
        public async Task<bool> SaveNewGallery()
        {
            // Blank or whitespace-only names set the error and return before anything is created;
            // the modal stays open.
            if (string.IsNullOrWhiteSpace(NewGalleryName))
            {
                NewGalleryNameError = true;
                return false;
            }
            NewGalleryNameError = false;

            var currentEvent = _galleryService.CurrentParent;
            // Without a current event nothing is created and the modal stays open.
            if (currentEvent == null) return false;

            // The name is trimmed here, so "  Party " is created as "Party".
            var result = await _galleryService.GenerateNewGalleryAsync(currentEvent, NewGalleryName.Trim(), "", false);

            if (result.Success && result.ResponseObject != null)
            {
                var gallery = result.ResponseObject;

                // Set cover image if provided
                if (!string.IsNullOrEmpty(NewGalleryCoverUrl))
                    await _galleryService.SetCoverImage(gallery, NewGalleryCoverUrl);

                // Upload pending images (sequential to limit memory pressure)
                int imgIdx = 0;
                // Images are created one at a time in list order, each awaited; entries with an
                // empty DataUrl are skipped.
                foreach (var img in NewGalleryPendingImages)
                {
                    imgIdx++;
                    if (!string.IsNullOrEmpty(img.DataUrl))
                        await _targetService.CreateFaceSwapTargetFromPathAsync(img.DataUrl, gallery.LocalId);
                }
                // Staged library targets are attached after the uploads, off the UI thread, using
                // the new gallery's LocalId.
                if (_newGalleryPendingTargets.Count > 0)
                {
                    var requests = _newGalleryPendingTargets
                        .Select(t => new FaceSwapTargetService.AttachTargetRequest(t.TargetLocalId, t.Name))
                        .ToList();
                    int newGalleryLocalId = gallery.LocalId;
                    await Task.Run(() => _targetService.AttachExistingTargetsToGallery(requests, newGalleryLocalId));
                }

                // The pending id is set before selection is requested, so OnGalleriesChanged
                // selects the new gallery once it appears in Galleries and EnsureGallerySelected
                // does not pick another one meanwhile.
                _pendingSelectGalleryLocalId = gallery.LocalId;
                _galleryService.SetCurrentGallery(gallery.LocalId);

                _telemetry.Log("faceswap_gallery_created", new (string, object?)[]
                {
                    ("gallery_local_id", gallery.LocalId),
                    ("pending_image_count", NewGalleryPendingImages.Count),
                    ("has_cover", !string.IsNullOrEmpty(NewGalleryCoverUrl))
                });
            }

            // The modal closes whether or not creation succeeded; the return value reports the
            // result.
            CloseNewGalleryModal();
            return result.Success;
        }

        /// <summary>Add an image to the new-gallery pending list from data URL or file path.</summary>
        public void AddNewGalleryPendingImage(string name, string dataUrl)
        {
            // Only the file name without extension is kept, so "photos/beach.jpg" becomes "beach".
            _newGalleryPendingImages.Add(new PendingImage
            {
                Name = System.IO.Path.GetFileNameWithoutExtension(name),
                DataUrl = dataUrl
            });
            // A copy is assigned so SetProperty sees a new reference and raises the change.
            NewGalleryPendingImages = new List<PendingImage>(_newGalleryPendingImages);
        }

        public void RemoveNewGalleryPendingImage(PendingImage img)
        {
            _newGalleryPendingImages.Remove(img);
            NewGalleryPendingImages = new List<PendingImage>(_newGalleryPendingImages);
        }

        /// <summary>Add selected existing galleries to the current event.</summary>
        public async Task AddExistingGalleries()
        {
            // Galleries are added one by one in the order the set enumerates; the last one becomes
            // the pending selection. With nothing ticked lastId stays -1 and selection is left
            // alone.
            int lastId = -1;
            foreach (var id in _selectedExistingIds.ToList())
            {
                await _galleryService.AddGalleryToCurrentEventByIdAsync(id);
                lastId = id;
            }
            if (lastId > 0)
            {
                _pendingSelectGalleryLocalId = lastId;
                _galleryService.SetCurrentGallery(lastId);
            }

            // The count is read before the set is cleared below.
            _telemetry.Log("faceswap_gallery_added_to_event", new (string, object?)[]
            {
                ("count", _selectedExistingIds.Count)
            });
            _selectedExistingIds.Clear();
            CloseNewGalleryModal();
        }

        public async Task DeleteSelectedExistingGalleriesAsync()
        {
            // Works on a copy of the ids. Ids missing from AllGalleries, the default gallery and
            // purchased packages are skipped; the rest are deleted one at a time.
            var ids = _selectedExistingIds.ToList();
            foreach (var id in ids)
            {
                var item = AllGalleries.FirstOrDefault(g => g.LocalId == id);
                if (item != null && item.GalleryEntity?.IsDefault != true && !item.IsPurchasedPackage)
                {
                    await _galleryService.DeleteGallery(id);
                }
            }

            _selectedExistingIds.Clear();
            OnPropertyChanged(nameof(SelectedExistingCount));
            OnPropertyChanged(nameof(SelectedDeletableExistingCount));
            ShowExistingDeleteConfirm = false;
        }

        // ── Edit-gallery modal methods ────────────────────────────────────────

        /// <summary>Open edit modal pre-filled with the currently selected gallery's name and cover.</summary>
        public void OpenEditGalleryModal(string existingCoverUrl = "")
        {
            // Does nothing without a selected gallery.
            if (SelectedGallery == null) return;
            EditGalleryName = SelectedGallery.Title;
            EditGalleryCoverUrl = existingCoverUrl;
            // Setting the cover URL just above marks it as changed, so the flag is reset here;
            // only later edits count.
            EditCoverChanged = false;
            EditGalleryNameError = false;
            EditSaving = false;
            ShowEditGalleryModal = true;
        }

        public void CloseEditGalleryModal() => ShowEditGalleryModal = false;

        /// <summary>Save edits for the currently selected gallery. Returns true on success.</summary>
        public async Task<bool> SaveEditGallery()
        {
            // Blank names fail validation before EditSaving is set.
            if (string.IsNullOrWhiteSpace(EditGalleryName))
            {
                EditGalleryNameError = true;
                return false;
            }
            EditGalleryNameError = false;
            EditSaving = true;

            var gallery = SelectedGallery?.GalleryEntity;
            // With no selected gallery nothing is written; the modal still closes and true is
            // returned.
            if (gallery != null)
            {
                // Renames only when the trimmed text differs from the stored name.
                if (gallery.Name != EditGalleryName.Trim())
                    await _galleryService.RenameGallery(gallery, EditGalleryName.Trim());

                // Cover cases: changed to a URL sets that cover; changed to empty while a cover
                // exists clears it locally; unchanged, or emptied with no cover, leaves it alone.
                if (EditCoverChanged && !string.IsNullOrEmpty(EditGalleryCoverUrl))
                {
                    await _galleryService.SetCoverImage(gallery, EditGalleryCoverUrl);
                }
                else if (EditCoverChanged && string.IsNullOrEmpty(EditGalleryCoverUrl)
                    && gallery.CoverImageLocalId > 0)
                {
                    gallery.CoverImageLocalId = -1;
                    gallery.CoverImageCloudId = "";
                    gallery.UpdatedTime = DateTime.UtcNow;
                    gallery.UpdatedTime = DateTime.UtcNow;
                    // Only galleries with a cloud object get the LocalChanged sync status; the
                    // entity is then written through the repository.
                    if (gallery.IsCloudObjectExist) gallery.CurrentSyncStatus = GalriVio.Client.UserDataLibrary.Models.SyncStatus.LocalChanged;
                    _galleryService.GalleryRepository.Update(gallery, false);
                }
            }

            EditSaving = false;
            CloseEditGalleryModal();
            return true;
        }

        public void OpenDeleteConfirmModal() => ShowDeleteConfirmModal = true;
        public void CloseDeleteConfirmModal() => ShowDeleteConfirmModal = false;

        public async Task DeleteSelectedGallery()
        {
            if (SelectedGallery != null)
            {
                // After removal from the current event, the first remaining gallery, if any, is
                // selected both here and in the service; with none left SelectedGallery becomes
                // null.
                await _galleryService.DeleteGalleryFromCurrentEventByIdAsync(SelectedGallery.LocalId);
                SelectedGallery = Galleries.FirstOrDefault();
                if (SelectedGallery != null)
                    _galleryService.SetCurrentGallery(SelectedGallery.LocalId);
            }
            CloseDeleteConfirmModal();
        }

        public void ReorderGallery(int fromLocalId, FaceSwapGalleryCurrentViewModel target)
            => _galleryService.PutGalleryOrderToOtherGalleryOrder(fromLocalId, target);

        // ── Pending uploads ───────────────────────────────────────────────────

        public ObservableCollection<PendingUpload> PendingUploads => _pendingUploads;

        public bool HasPendingUploads => _pendingUploads.Count > 0;

        public PendingUpload AddPendingUpload(string fileName)
        {
            // Returns the placeholder so the caller can pass it to AddCardFromPath, which
            // schedules its removal.
            var pending = new PendingUpload { FileName = fileName };
            _pendingUploads.Add(pending);
            // The collection raises its own changes, but the property and HasPendingUploads are
            // also announced for bindings that watch the view model.
            OnPropertyChanged(nameof(PendingUploads));
            OnPropertyChanged(nameof(HasPendingUploads));
            return pending;
        }

        public void RemovePendingUpload(PendingUpload pending)
        {
            _pendingUploads.Remove(pending);
            OnPropertyChanged(nameof(PendingUploads));
            OnPropertyChanged(nameof(HasPendingUploads));
        }

        public async Task AddCardFromPath(string filePath, int galleryLocalId = -1, PendingUpload? pending = null)
        {
            if (pending != null)
            {
                // The entry's flags are changed in place, so PendingUploads is re-announced for
                // the page to re-read them.
                pending.IsProcessing = true;
                OnPropertyChanged(nameof(PendingUploads));
            }

            // Early visual: image appears in the list (dimmed) right after DB write,
            // while face is still being detected.
            Action<int>? onImported = (imgId) => OnPendingImageImported(pending, imgId);

            // The callback fires on the worker thread when the image row is inserted, before face
            // detection ends. Task.Run unwraps the async call, so createResult is the service's
            // result; the gallery overload is used only for a positive galleryLocalId.
            var createResult = await Task.Run(() =>
                galleryLocalId > 0
                    ? _targetService.CreateFaceSwapTargetFromPathAsync(filePath, galleryLocalId, onImported)
                    : _targetService.CreateFaceSwapTargetFromPathAsync(filePath, onImported));

            if (pending != null)
            {
                // A null result or image sets MediaLocalId to 0; the entry is marked done either
                // way.
                pending.MediaLocalId = createResult?.Image?.LocalId ?? 0;
                pending.IsProcessing = false;
                pending.IsDone = true;
                OnPropertyChanged(nameof(PendingUploads));
                // Not awaited: the entry is removed about 600 ms later, so the done state is
                // visible briefly.
                _ = RemovePendingAfterDelayAsync(pending);
            }
        }

        private async Task RemovePendingAfterDelayAsync(PendingUpload pending)
        {
            // ConfigureAwait(false) may resume off the UI thread, which is why the removal goes
            // through the dispatcher.
            await Task.Delay(600).ConfigureAwait(false);
            await _uiDispatcher.InvokeAsync(() => RemovePendingUpload(pending));
        }

        /// <summary>Writes image-only record to DB synchronously (no face detection), to claim a slot.</summary>
        public int ImportImageOnly(string fullPath)
            => _targetService.ImportImageForPending(fullPath);

        /// <summary>Called by service (inside background Task.Run) the moment the image row is inserted.</summary>
        private void OnPendingImageImported(PendingUpload? pending, int imageLocalId)
        {
            // Ignored without a pending entry or a positive image id.
            if (pending == null || imageLocalId <= 0) return;
            pending.MediaLocalId = imageLocalId;
            // _ = to avoid blocking the background thread
            _ = _uiDispatcher.InvokeAsync(() => OnPropertyChanged(nameof(PendingUploads)));
        }

        public void RemoveCard(GalriVio.Client.FaceSwapLibrary.Models.ViewModels.FaceSwapTargetViewModel card)
            => _targetService.DeleteTargetFromCurrentGallery(card.LocalId);

        public void ReorderCard(int fromId, int toOrderId)
            => _targetService.PutTargetOrderToOtherTargetOrder(fromId, toOrderId, true);

        /// <summary>
        /// faceIndex must be a valid index into card.FaceTargets; the face's current Disabled value
        /// is flipped and the card's result returned.
        /// </summary>
        public bool ToggleFace(GalriVio.Client.FaceSwapLibrary.Models.ViewModels.FaceSwapTargetViewModel card, int faceIndex)
            => card.SetFaceDisabled(faceIndex, !card.FaceTargets[faceIndex].Disabled);

        // ── Gallery-manager card thumbs support ───────────────────────────────

        /// <summary>Returns the count of non-removed targets in the given (local) gallery.</summary>
        public int GetTargetCountByGallery(int galleryLocalId)
            => _targetService.GetTargetCountByGallery(galleryLocalId);

        /// <summary>Returns up to 4 image local-IDs for the mosaic thumbnail of the given gallery.</summary>
        public List<int> GetMosaicImageLocalIds(int galleryLocalId)
            => _targetService.GetMosaicImageLocalIds(galleryLocalId, 4);

        /// <summary>Swap two indices in the galleries list and persist the new order.</summary>
        public void ReorderGalleryByIndex(int fromIndex, int toIndex)
        {
            // Out-of-range indices on either side are ignored; the service places the gallery at
            // fromIndex relative to the one at toIndex, and the list is not changed here.
            if (fromIndex < 0 || fromIndex >= Galleries.Count) return;
            if (toIndex < 0 || toIndex >= Galleries.Count) return;

            var from = Galleries[fromIndex];
            var to = Galleries[toIndex];
            ReorderGallery(from.LocalId, to);
        }

        /// <summary>Insert-move a target card from one index to another and persist the new order.</summary>
        public void ReorderCardByIndex(int fromIndex, int toIndex)
        {
            // Equal or out-of-range indices do nothing. Move inserts rather than swaps: from 0 to
            // 2 turns [A, B, C] into [B, C, A], and that order is then saved.
            if (fromIndex < 0 || fromIndex >= Cards.Count) return;
            if (toIndex < 0 || toIndex >= Cards.Count) return;
            if (fromIndex == toIndex) return;

            Cards.Move(fromIndex, toIndex);
            _targetService.SaveCurrentTargetOrder();
        }

        // ── Event handlers ────────────────────────────────────────────────────

        private void OnGalleriesChanged(object? sender, EventArgs e)
        {
            foreach (var _ in Galleries)
                OnPropertyChanged(nameof(Galleries));
            // Loading state and counts are read straight from the service, so they are
            // re-announced on every gallery change.
            OnPropertyChanged(nameof(IsGalleryLoading));
            OnPropertyChanged(nameof(PendingGalleryCount));
            OnPropertyChanged(nameof(TotalGalleryCount));

            // After a post-save event refresh, make the pending gallery current
            if (_pendingSelectGalleryLocalId > 0)
            {
                // A just-saved gallery takes priority: once it is in Galleries it is made current,
                // the pending id cleared, and the fallback below skipped. If it is not there yet
                // the id stays pending and the fallback can still run.
                var target = Galleries.FirstOrDefault(g => g.LocalId == _pendingSelectGalleryLocalId);
                if (target != null)
                {
                    _pendingSelectGalleryLocalId = -1;
                    _galleryService.SetCurrentGallery(target.LocalId);
                    return;
                }
            }

            // Falls back to the first gallery only when nothing is selected.
            if (SelectedGallery == null && Galleries.Count > 0)
                _galleryService.SetCurrentGallery(Galleries[0].LocalId);
        }

        private void OnCurrentGalleryChanged(object? sender, FaceSwapGalleryLocalEntity? gallery)
        {
            // Matches by LocalId in Galleries; if the gallery is not in that list yet,
            // SelectedGallery becomes null.
            if (gallery != null)
                SelectedGallery = Galleries.FirstOrDefault(g => g.LocalId == gallery.LocalId);
            else
                SelectedGallery = null;
        }

        /// <summary>
        /// Ensures a gallery is selected so targets display immediately.
        /// Skipped if a save operation is pending gallery selection.
        /// </summary>
        public void EnsureGallerySelected()
        {
            // Does nothing while a pending id is set, so it cannot override the gallery
            // SaveNewGallery or AddExistingGalleries is waiting for.
            if (SelectedGallery == null && _pendingSelectGalleryLocalId <= 0 && Galleries.Count > 0)
                _galleryService.SetCurrentGallery(Galleries[0].LocalId);
        }

        private void OnTargetsChanged(object? sender, EventArgs e)
        {
            // While a default-gallery restore is running, refresh the progress text.
            if (IsRestoringDefault)
            {
                OnPropertyChanged(nameof(RestoreProgressText));
            }

            // Re-subscribe to card property changes (e.g. FaceTargets imported)
            foreach (var card in _subscribedCards.ToList())
                card.PropertyChanged -= OnCardPropertyChanged;
            _subscribedCards.Clear();
            // Unsubscribing first keeps each card to one handler and detaches cards no longer in
            // the gallery; iterating ToList copies guards against the collections changing during
            // the loops.
            foreach (var card in Cards.ToList())
            {
                card.PropertyChanged += OnCardPropertyChanged;
                _subscribedCards.Add(card);
            }

            OnPropertyChanged(nameof(Cards));
            OnPropertyChanged(nameof(PendingTargetCount));
            OnPropertyChanged(nameof(TotalTargetCount));
        }

        private void OnCardPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only FaceTargets changes are passed on, as a Cards notification.
            if (e.PropertyName == nameof(FaceSwapTargetViewModel.FaceTargets))
                OnPropertyChanged(nameof(Cards));
        }

        private void OnTargetGenerationFailed(object? sender, TargetGenerationFailedArg e)
        {
            // Logs the result code, then forwards the same argument to subscribers of
            // TargetGenerationFailedForUI.
            _telemetry.Log("faceswap_target_generation_failed", new (string, object?)[]
            {
                ("reason", e.ResultCode.ToString())
            });
            TargetGenerationFailedForUI?.Invoke(this, e);
        }

        private void OnTargetGenerated(object? sender, TargetGeneratedArg e)
        {
            _telemetry.Log("faceswap_target_generated", new (string, object?)[]
            {
                ("target_local_id", e.Target?.LocalId ?? 0)
            });
        }

        private void OnSettingChanged(object? sender, GalriVio.Client.SettingsLibrary.Models.SettingValueChangedEventArgs e)
        {
            if (e.Key == "AiFaceSwapSurpriseActive")
                OnPropertyChanged(nameof(SurpriseEffect));
        }

        public void Dispose()
        {
            // Card handlers are removed first, then each of the six service subscriptions made in
            // the constructor.
            foreach (var card in _subscribedCards)
                card.PropertyChanged -= OnCardPropertyChanged;
            _subscribedCards.Clear();

            _galleryService.GalleriesOfCurrentEventChanged -= OnGalleriesChanged;
            _galleryService.CurrentGalleryChanged -= OnCurrentGalleryChanged;
            _targetService.TargetsOfCurrentGalleryChanged -= OnTargetsChanged;
            _targetService.TargetGenerationFailed -= OnTargetGenerationFailed;
            _targetService.TargetGenerated -= OnTargetGenerated;
            _settingsService.AnyValueChanged -= OnSettingChanged;
        }
    }
}
