/*
 * Keeps the user's face-swap galleries in sync across the local repositories, the cloud API and
 * four UI-bound observable collections, and manages each gallery's links to events through
 * junction rows handled by the base class. Refresh requests go through latest-wins coalescers, and
 * some go through debouncers first, before reaching the Process… handlers, which feed the
 * collection updaters. The updaters apply their changes through the UI dispatcher. A login resets
 * the own-gallery sync flag, posts an own-gallery fetch and starts a background repair of aspect
 * ratios. After a sync, EnsureDefaultGalleryAfterSync makes sure a single local default gallery
 * exists.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.FaceSwapLibrary.Models.ViewModels;
using GalriVio.Client.FaceSwapLibrary.Repositories;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;

namespace GalriVio.Client.FaceSwapLibrary.Services
{
	public partial class FaceSwapGalleryService : JunctionBoundServiceBase<FaceSwapGalleryLocalEntity, FaceSwapGalleryEventJunctionLocalEntity>, INotifyPropertyChanged
	{
		private readonly FaceSwapGalleryRepository _galleryRepository;
		private readonly FaceSwapGalleryEventJunctionRepository _junctionRepository;
		private readonly ImageProcessorLocalService _imageService;
		private readonly IApiClientService _apiClientService;
		private readonly ILogger<FaceSwapGalleryService> _logger;
		private readonly IUserDialogNotifier _userDialogNotifier;
		private readonly IUiDispatcher _uiDispatcher;
		private readonly IAuthReadOnly _auth;
		private readonly EventSyncPolicy _syncPolicy;

		public int PendingGalleryCount { get; private set; } = 0;
		public int TotalGalleryCount { get; private set; } = 0;

		/// <summary>
		/// Each updater matches a view model to an entity by LocalId on both sides, so rows are
		/// found by identity rather than by list position.
		/// </summary>
		private readonly ObservableCollectionUpdater<FaceSwapGalleryLocalEntity, FaceSwapGalleryPopupViewModel> _popupUpdater;
		private readonly ObservableCollectionUpdater<FaceSwapGalleryLocalEntity, FaceSwapGalleryViewModel> _favoriteUpdater;
		private readonly ObservableCollectionUpdater<FaceSwapGalleryLocalEntity, FaceSwapGalleryPopupViewModel> _allUpdater;
		private readonly ObservableCollectionUpdater<FaceSwapGalleryLocalEntity, FaceSwapGalleryCurrentViewModel> _currentEventUpdater;

		/// <summary>
		/// Push and pull each get their own handler instance, both created with no arguments in the
		/// constructor.
		/// </summary>
		private readonly MediaSyncHandler<FaceSwapGalleryLocalEntity> _pushMediaSync;
		private readonly MediaSyncHandler<FaceSwapGalleryLocalEntity> _pullMediaSync;

		/// <summary>
		/// Each coalescer is built in the constructor with one Process… handler and a no-op second
		/// callback.
		/// </summary>
		private readonly LatestWinsCoalescer<GalleryOrderChangeRequest> _galleryOrderChangeCoalescer;

		private readonly LatestWinsCoalescer<UpdateRequest> _updateAllGalleriesCoalescer;
		private readonly RequestDebouncer _updateAllGalleriesDebouncer;

		private readonly LatestWinsCoalescer<UpdateRequest> _updateCurrentEventGalleriesCoalescer;
		private readonly LatestWinsCoalescer<UpdateRequest> _updateCurrentEventGalleriesPopupCoalescer;

		private readonly LatestWinsCoalescer<UpdateRequest> _updateFavoriteGalleriesCoalescer;
		private readonly RequestDebouncer _updateFavoriteGalleriesDebouncer;

		private readonly LatestWinsCoalescer<UpdateRequest> _getOwnGalleriesCoalescer;
		private readonly LatestWinsCoalescer<GetRequest> _getEventGalleriesCoalescer;

		private bool _isReordering;

		private bool _isGalleryLoading = false;
		/// <summary>
		/// Reset to false on every login, just before the own-gallery fetch is posted; volatile
		/// makes that write visible to other threads without taking a lock.
		/// </summary>
		private volatile bool _ownGalleriesSyncCompleted = false;

		public bool IsGalleryLoading
		{
			get { return _isGalleryLoading; }
			set
			{
				// PropertyChanged is raised only on a real change, so setting the same value twice
				// notifies bound UI once.
				if (_isGalleryLoading != value)
				{
					_isGalleryLoading = value;
					OnPropertyChanged();
				}
			}
		}

		public event PropertyChangedEventHandler? PropertyChanged;
		protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		// Event raised when the list of galleries for the current event changes.
		public event EventHandler GalleriesOfCurrentEventChanged;

		// Event raised when a gallery's data is populated and it's ready to load
		public event EventHandler<int> GalleryBecameReady; // GalleryLocalId

		public event EventHandler<FaceSwapGalleryLocalEntity> CurrentGalleryChanged;

		/// <summary>Raised after the default gallery is created locally during sync seed.</summary>
		public event EventHandler<FaceSwapGalleryLocalEntity> DefaultGalleryCreated;

		// Expose repositories for ViewModel access
		public FaceSwapGalleryRepository GalleryRepository => _galleryRepository;
		public FaceSwapGalleryEventJunctionRepository JunctionRepository => _junctionRepository;

		/// <summary>
		/// Sanitizes a gallery entity that has an orphaned <c>CloudId</c> before a force-recreate POST.
		/// </summary>
		public void InvalidatePhantomCloudIdForRecreate(int localId)
		{
			var gallery = _galleryRepository.GetById(localId);
			if (gallery == null || string.IsNullOrEmpty(gallery.CloudId))
				return;

			// Clears the cloud identity, zeroes the server version and timestamp, and marks the
			// row LocalOnly, so the later POST treats the gallery as never uploaded; galleries
			// without a CloudId are left as they are.
			gallery.CloudId = null;
			gallery.ActiveServerVersion = 0;
			gallery.ActiveServerUpdatedAtUtc = default;
			gallery.CurrentSyncStatus = SyncStatus.LocalOnly;
			// Passes skipChangeTracking: false, so this reset is recorded as a local change.
			_galleryRepository.Update(gallery, skipChangeTracking: false);
		}

		public void OnImageRemoteDeleted(string imageCloudId)
		{
			if (string.IsNullOrEmpty(imageCloudId)) return;

			var galleries = _galleryRepository.GetByCoverImageCloudId(imageCloudId);
			if (galleries.Count == 0) return;

			// Every gallery whose cover pointed at the deleted image loses only its cloud cover
			// reference; the rows are written with skipChangeTracking: true, unlike the reset
			// above.
			foreach (var g in galleries)
			{
				g.CoverImageCloudId = null;
				_galleryRepository.Update(g, skipChangeTracking: true);
			}
		}
		public ObservableCollection<FaceSwapGalleryPopupViewModel> GalleriesAll { get; } = new ObservableCollection<FaceSwapGalleryPopupViewModel>();
		public ObservableCollection<FaceSwapGalleryPopupViewModel> GalleriesOfCurrentEventPopUp { get; } = new ObservableCollection<FaceSwapGalleryPopupViewModel>();
		public ObservableCollection<FaceSwapGalleryCurrentViewModel> GalleriesOfCurrentEvent { get; } = new ObservableCollection<FaceSwapGalleryCurrentViewModel>();
		public ObservableCollection<FaceSwapGalleryViewModel> FavoriteGalleries { get; } = new ObservableCollection<FaceSwapGalleryViewModel>();

		/// <summary>
		/// Starts at DateTime.MinValue, so IsLoadingCreatingTarget stays false until this field is
		/// set; once set, the property is true for 15 seconds (set 10 s ago gives true, set 20 s
		/// ago gives false).
		/// </summary>
		private DateTime dtLastActivity = DateTime.MinValue;
		private bool IsLoadingCreatingTarget => (DateTime.UtcNow - dtLastActivity).TotalSeconds < 15;
		/// <summary>
		/// Builds a new list on each read, holding six of the seven coalescers;
		/// _getEventGalleriesCoalescer is not in it.
		/// </summary>
		private List<ILatestWinsCoalescer> _allCoalescers => new List<ILatestWinsCoalescer>
		{
			_galleryOrderChangeCoalescer,
			_updateAllGalleriesCoalescer,
			_updateCurrentEventGalleriesCoalescer,
			_updateCurrentEventGalleriesPopupCoalescer,
			_updateFavoriteGalleriesCoalescer,
			_getOwnGalleriesCoalescer
		};

		protected readonly object _lockObject = new object();
		private List<int> _updateAllGalleriesForceIds = new List<int>();
		FaceSwapGalleryLocalEntity? _currentGallery;
		FaceSwapTargetGalleryJunctionRepository _targetGalleryJunctionRepository;

		public FaceSwapGalleryService(
		FaceSwapGalleryRepository galleryRepository,
		FaceSwapGalleryEventJunctionRepository junctionRepository,
		ImageProcessorLocalService imageService,
		IApiClientService apiClientService,
		ILogger<FaceSwapGalleryService> logger,
		IUserDialogNotifier userDialogNotifier,
		IUiDispatcher uiDispatcher,
		IAuthReadOnly auth,
		EventSyncPolicy syncPolicy)
		: base(junctionRepository,
			   j => j.EventLocalId,
			   j => j.GalleryLocalId,
			   j => j.SortOrder,
			   (j, order) => j.SortOrder = order)
		{
			_galleryRepository = galleryRepository;
			_junctionRepository = junctionRepository;

			_imageService = imageService;
			_apiClientService = apiClientService;
			_logger = logger;
			_userDialogNotifier = userDialogNotifier;
			_uiDispatcher = uiDispatcher;
			_auth = auth;
			_syncPolicy = syncPolicy;

			_auth.LoginStatusChanged += _auth_LoginStatusChanged;

			// Wraps the dispatcher so every updater applies its collection edits on the UI thread
			// and callers can await completion.
			var uiInvoker = new Func<Action, Task>(action => _uiDispatcher.InvokeAsync(action));

			// Initialize centralized collection updaters
			_popupUpdater = new ObservableCollectionUpdater<FaceSwapGalleryLocalEntity, FaceSwapGalleryPopupViewModel>(
				uiInvoker,
				vm => vm.LocalId,
				e => e.LocalId
			);

			_favoriteUpdater = new ObservableCollectionUpdater<FaceSwapGalleryLocalEntity, FaceSwapGalleryViewModel>(
				uiInvoker,
				vm => vm.LocalId,
				e => e.LocalId
			);

			_allUpdater = new ObservableCollectionUpdater<FaceSwapGalleryLocalEntity, FaceSwapGalleryPopupViewModel>(
				uiInvoker,
				vm => vm.LocalId,
				e => e.LocalId
			);

			_currentEventUpdater = new ObservableCollectionUpdater<FaceSwapGalleryLocalEntity, FaceSwapGalleryCurrentViewModel>(
				uiInvoker,
				vm => vm.LocalId,
				e => e.LocalId
			);

			_pushMediaSync = new MediaSyncHandler<FaceSwapGalleryLocalEntity>();
			_pullMediaSync = new MediaSyncHandler<FaceSwapGalleryLocalEntity>();

			_galleryOrderChangeCoalescer = new LatestWinsCoalescer<GalleryOrderChangeRequest>(ProcessGalleryOrderAsync, _ => { });

			_updateAllGalleriesCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessAllGalleriesListAsync, _ => { });
			// Each id given to the debouncer is posted to the all-galleries coalescer as an
			// UpdateRequest; 1000 and 10000 are passed straight to RequestDebouncer. The favorites
			// debouncer below is set up the same way.
			_updateAllGalleriesDebouncer = new RequestDebouncer(id => _updateAllGalleriesCoalescer.Post(new UpdateRequest(id)), 1000, 10000);

			_updateCurrentEventGalleriesCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateCurrentGalleryListAsync, _ => { });
			_updateCurrentEventGalleriesPopupCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateCurrentGalleryPopupListAsync, _ => { });

			_updateFavoriteGalleriesCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessFavoriteGalleryListAsync, _ => { });
			_updateFavoriteGalleriesDebouncer = new RequestDebouncer(id => _updateFavoriteGalleriesCoalescer.Post(new UpdateRequest(id)), 1000, 10000);

			_getOwnGalleriesCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessGetOwnGalleriesListAsync, _ => { });
			_getEventGalleriesCoalescer = new LatestWinsCoalescer<GetRequest>(ProcessGetEventGalleriesListAsync, _ => { });
		}

		private void _auth_LoginStatusChanged(object? sender, bool e)
		{
			// Only a login (true) does work here; a logout passes through without touching state.
			if (e)
			{
				_ownGalleriesSyncCompleted = false;
				_getOwnGalleriesCoalescer.Post(new UpdateRequest(-1));
				// Repair aspect ratios in the background
				_ = Task.Run(() => MigrateAspectRatios());
			}
		}

		public void MigrateAspectRatios()
		{
			try
			{
				// Deleted and null rows are filtered out first, so only live galleries are
				// checked.
				var allGalleries = _galleryRepository.GetAll()
					.Where(x => x != null && !x.Deleted)
					.ToList();

				var total = allGalleries.Count;
				int defaultsFound = 0;
				int fixedCount = 0;
				int skippedCount = 0;

				foreach (var g in allGalleries)
				{
					var currentRatio = g.AspectRatio;

					// If it's the default 1:1 or invalid, try to re-calc from cover image
					if (currentRatio <= 0 || Math.Abs(currentRatio - 1.0) < 0.001)
					{
						defaultsFound++;

						if (g.CoverImageLocalId <= 0)
						{
							skippedCount++;
							continue;
						}

						var cover = _imageService.Repository.GetById(g.CoverImageLocalId);
						// A cover that is missing, or has zero or negative width or height, cannot
						// give a ratio, so the gallery keeps its current value.
						if (cover == null || cover.Width <= 0 || cover.Height <= 0)
						{
							skippedCount++;
							continue;
						}

						var newRatio = cover.AspectRatio;
						// The row is written only when the cover's ratio differs by 0.001 or more.
						// For example, current 1.0 with cover 0.75 is updated, but current 1.0
						// with cover 1.0005 is left alone.
						if (Math.Abs(newRatio - currentRatio) >= 0.001)
						{
							g.AspectRatio = newRatio;
							_galleryRepository.Update(g, skipChangeTracking: false);
							fixedCount++;
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Any exception thrown here is swallowed, so a sync never fails because of default-gallery
		/// handling.
		/// </summary>
		private void EnsureDefaultGalleryAfterSync(bool serverHasDefault)
		{
			try
			{
				var existing = _galleryRepository.GetDefault();
				if (existing != null)
				{
					// An existing default that has a positive LocalId, no CloudId and
					// DefaultsSeeded still false gets DefaultGalleryCreated raised again on each
					// sync until one of those conditions changes.
					if (existing.LocalId > 0
						&& !existing.DefaultsSeeded
						&& string.IsNullOrEmpty(existing.CloudId))
					{
						DefaultGalleryCreated?.Invoke(this, existing);
					}
					return;
				}

				// A new default is created only if the server reports none and no local row
				// matches the wider check in HasAnyDefaultGallery.
				if (serverHasDefault || HasAnyDefaultGallery())
					return;

				var newGallery = new FaceSwapGalleryLocalEntity
				{
					Name = "Default Gallery",
					IsDefault = true,
					DefaultId = "default",
					GeneratedTime = DateTime.UtcNow,
					UpdatedTime = DateTime.UtcNow
				};

				var response = _galleryRepository.Insert(newGallery);
				// The event is raised only for an insert that succeeded and returned a saved row
				// with a positive LocalId that is not yet seeded.
				if (response.Success
					&& response.ResponseObject != null
					&& response.ResponseObject.LocalId > 0
					&& !response.ResponseObject.DefaultsSeeded)
				{
					DefaultGalleryCreated?.Invoke(this, response.ResponseObject);
				}
			}
			catch
			{
			}
		}

		private bool HasAnyDefaultGallery()
		{
			try
			{
				// Matches a default by any of three markers: the IsDefault flag, DefaultId
				// "default", or the name "Default Gallery". This catches rows that GetDefault did
				// not return.
				return _galleryRepository.GetAll()
					.Any(x => x != null && !x.Deleted
						&& (x.IsDefault || x.DefaultId == "default" || x.Name == "Default Gallery"));
			}
			catch
			{
				// A read failure reports that no default exists, which lets the caller go on to
				// insert one.
				return false;
			}
		}

		protected override int GetEntityLocalId(FaceSwapGalleryLocalEntity entity)
		{
			return entity.LocalId;
		}

		/// <summary>
		/// Returns an initializer that the base class runs on each new junction. It copies both
		/// local and cloud ids of the gallery and the event, so a gallery that is only local gets a
		/// null GalleryCloudId, and it stamps AddedTime in UTC.
		/// </summary>
		protected override Action<FaceSwapGalleryEventJunctionLocalEntity> ConfigureNewJunction(FaceSwapGalleryLocalEntity gallery, EntityDbInfo parentInfo)
		{
			return j =>
			{
				j.GalleryLocalId = gallery.LocalId;
				j.GalleryCloudId = gallery.CloudId;
				j.EventLocalId = parentInfo.LocalId;
				j.EventCloudId = parentInfo.CloudId;
				j.AddedTime = DateTime.UtcNow;
			};
		}
	}
}
