/*
 * Sets up the template service's shared state and its asynchronous refresh pipeline, and pulls an
 * event's template assignments from the server into local junction rows. The constructor stores
 * the injected services, subscribes to login changes, and binds each kind of refresh to its own
 * LatestWinsCoalescer. Five gallery refreshes are fronted by a GalleryRefreshGate that posts into
 * the matching coalescer. The public request methods only post a GetRequest;
 * ProcessGetEventTemplagesAsync then fetches the event's templates, removes local links the server
 * no longer lists, updates or adds the rest, realigns sort order after additions, and finally asks
 * the three current-event galleries to refresh.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.TemplateManagementLibrary.Core.Models.Api;
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.CommonLibrary.Services;

namespace GalriVio.Client.TemplateManagementLibrary.Services
{
    public partial class TemplateService : INotifyPropertyChanged, ITemplateLayerLookup
    {
        /// <summary>
        /// These are get-only properties with initializers, so each collection instance is created
        /// once and never replaced. Consumers keep one reference and see later changes only through
        /// CollectionChanged.
        /// </summary>
        public ObservableCollection<TemplateCurrentEventViewModel> PhotoCaptureTemplatesOfCurrentEvent { get; } = [];
        public ObservableCollection<TemplateCurrentEventViewModel> VideoPrintTemplatesOfCurrentEvent { get; } = [];
        public ObservableCollection<TemplateCurrentEventViewModel> VideoCaptureGifTemplatesOfCurrentEvent { get; } = [];

        public ObservableCollection<TemplatePopupViewModel> DefaultPhotoTemplates { get; } = [];
        public ObservableCollection<TemplatePopupViewModel> DefaultVideoTemplates { get; } = [];

        public ObservableCollection<TemplatePopupViewModel> AllLocalPhotoTemplates { get; } = [];
        public ObservableCollection<TemplatePopupViewModel> AllLocalVideoTemplates { get; } = [];
        public ObservableCollection<TemplatePopupViewModel> AllLocalVideoGifTemplates { get; } = [];

        public ObservableCollection<TemplatePopupViewModel> EditorPhotoTemplates { get; } = [];
        public ObservableCollection<TemplatePopupViewModel> EditorVideoGifTemplates { get; } = [];

        /// <summary>
        /// This is an int-keyed map with byte values, one per gallery; only the keys carry
        /// information.
        /// </summary>
        private readonly ConcurrentDictionary<int, byte> updateCurrentPhotoTemplateGalleryForceIds = new();

        private readonly ConcurrentDictionary<int, byte> updateCurrentVideoTemplateGalleryForceIds = new();

        private readonly ConcurrentDictionary<int, byte> updateCurrentVideoGifTemplateGalleryForceIds = new();

        private readonly ConcurrentDictionary<int, byte> updateAllLocalPhotoTemplatesForceIds = new();

        private readonly ConcurrentDictionary<int, byte> updateAllLocalVideoTemplatesForceIds = new();

        private readonly ConcurrentDictionary<int, byte> updateAllLocalVideoGifTemplatesForceIds = new();

        /// <summary>
        /// The field is volatile, so readers on other threads see the latest assigned set
        /// reference. This covers swapping in a whole new HashSet, not changes made inside an
        /// existing set.
        /// </summary>
        private volatile HashSet<string> _notAllowedEditorTemplateCloudIds = new();

        private readonly ConcurrentDictionary<int, byte> updateEditorPhotoTemplatesForceIds = new();

        private readonly ConcurrentDictionary<int, byte> updateEditorVideoGifTemplatesForceIds = new();

        /// <summary>
        /// RunContinuationsAsynchronously keeps code awaiting this task from running inline on the
        /// thread that completes it.
        /// </summary>
        private TaskCompletionSource<bool> _defaultGalleriesLoadedTcs =
            new(TaskCreationOptions.RunContinuationsAsynchronously);

        private bool IsCreditConsumingTemplatesAllowed = true;
        private bool IsInternetRequiredTemplatesAllowed = true;
        protected readonly object _lockObject = new object();



        public TemplateService(
            TemplateRepository templateRepository,
            TemplateEventJunctionRepository templateEventJunctionRepository,
            IUserDialogNotifier userDialogNotifier,
            ILogger<TemplateService> logger,
            ImageProcessorLocalService imageService,
            IVideoProcessorService videoService,
            IUiDispatcher uiDispatcher,
            ISettingsService settingsService,
            IAuthReadOnly auth,
            IApiClientService apiClientService,
            TemplateRender templateRender,
            SettingsLibrary.Services.EventSyncPolicy syncPolicy,
            IEnumerable<EventTypeDefaultTemplateInfo>? eventTypeTemplates = null,
            IDeviceLicenseInfoManager? licenseManager = null)
        {
            _licenseManager = licenseManager;
            // A null argument becomes an empty list. The service therefore always holds a non-null
            // list that is copied at construction.
            _eventTypeTemplates = (eventTypeTemplates ?? Enumerable.Empty<EventTypeDefaultTemplateInfo>()).ToList();
            _syncPolicy = syncPolicy;
            _settingsService = settingsService;
            _templateRepository = templateRepository;
            _templateEventJunctionRepository = templateEventJunctionRepository;
            _userDialogNotifier = userDialogNotifier;
            _logger = logger;
            _imageService = imageService;
            _uiDispatcher = uiDispatcher;
            _auth = auth;
            // This hooks the auth event. From here on, login status changes reach
            // _auth_LoginStatusChanged for the lifetime of the auth object's subscription.
            _auth.LoginStatusChanged += _auth_LoginStatusChanged;
            _apiClientService = apiClientService;
            _templateRender = templateRender;
            _videoService = videoService;
            // Each coalescer is bound to one Process method, and every later Post on it feeds
            // requests to that method together with a CancellationToken. The second argument
            // receives exceptions and does nothing with them.
            _updateCurrentPhotoTemplateGalleryCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateCurrentPhotoTemplatesGalleryAsync, ex => { });
            _updateCurrentVideoPrintTemplateGalleryCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateCurrentVideoPrintTemplatesGalleryAsync, ex => { });
            _updateCurrentVideoGifTemplateGalleryCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateCurrentVideoGifTemplatesGalleryAsync, ex => { });
            _updateAllLocalPhotoTemplatesCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateAllLocalPhotoTemplatesAsync, ex => { });
            _updateAllLocalVideoTemplatesCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateAllLocalVideoTemplatesAsync, ex => { });
            _updateAllLocalVideoGifTemplatesCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateAllLocalVideoGifTemplatesAsync, ex => { });
            _templatesOfEventOrderChangeCoalescer = new LatestWinsCoalescer<OrderChangeRequest>(ProcessOrderChangePhotoTemplatesGalleryAsync, ex => { });
            _updateDefaultTemplatesCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateDefaultTemplageAsync, ex => { });
            _generateDefaultTemplatesCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessGenerateDefaultTemplageAsync, ex => { });
            _getOwnTemplatesCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessGetOwnTemplagesAsync, ex => { });
            _getEditorTemplatesCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessGetEditorTemplatesAsync, ex => { });
            _updateEditorPhotoTemplatesCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateEditorPhotoTemplatesAsync, ex => { });
            _updateEditorVideoGifTemplatesCoalescer = new LatestWinsCoalescer<UpdateRequest>(ProcessUpdateEditorVideoGifTemplatesAsync, ex => { });
            _getEventTemplatesCoalescer = new LatestWinsCoalescer<GetRequest>(ProcessGetEventTemplagesAsync, ex => { });
            // Gallery refreshes go through a gate configured with GalleryQuietMs and
            // GalleryMaxWaitMs. The gate invokes the lambda with an id, and that call posts an
            // UpdateRequest to the matching coalescer.
            _allLocalPhotoTemplatesDebouncer = new GalleryRefreshGate("AllLocalPhotoTemplates",
                id => _updateAllLocalPhotoTemplatesCoalescer.Post(new UpdateRequest(id)),
                GalleryQuietMs, GalleryMaxWaitMs);
            _allLocalVideoTemplatesDebouncer = new GalleryRefreshGate("AllLocalVideoTemplates",
                id => _updateAllLocalVideoTemplatesCoalescer.Post(new UpdateRequest(id)),
                GalleryQuietMs, GalleryMaxWaitMs);
            _allLocalVideoGifTemplatesDebouncer = new GalleryRefreshGate("AllLocalVideoGifTemplates",
                id => _updateAllLocalVideoGifTemplatesCoalescer.Post(new UpdateRequest(id)),
                GalleryQuietMs, GalleryMaxWaitMs);
            _editorPhotoTemplatesDebouncer = new GalleryRefreshGate("EditorPhotoTemplates",
                id => _updateEditorPhotoTemplatesCoalescer.Post(new UpdateRequest(id)),
                GalleryQuietMs, GalleryMaxWaitMs);
            _editorVideoGifTemplatesDebouncer = new GalleryRefreshGate("EditorVideoGifTemplates",
                id => _updateEditorVideoGifTemplatesCoalescer.Post(new UpdateRequest(id)),
                GalleryQuietMs, GalleryMaxWaitMs);
        }

        private readonly ConcurrentDictionary<string, byte> _layerImageImportTried = new();
        /// <summary>
        /// ConcurrentBag allows adds from several threads at once but keeps no order, so anything
        /// read from it must not rely on insertion order.
        /// </summary>
        private readonly ConcurrentBag<MediaBindRecord> mediaPullJunctionRecords = new();
        private readonly ConcurrentBag<MediaBindRecord> mediaPushJunctionRecords = new();

        private readonly ConcurrentDictionary<int, DateTime> _pendingMediaLogAt = new();

        private readonly ConcurrentDictionary<string, byte> _pendingMediaGiveUpLogged = new();

        /// <summary>
        /// This forwards directly to RequestGetEventEffects and adds no checks of its own.
        /// </summary>
        public void GetEventJuncs(EntityDbInfo entityDbInfo)
        {
            RequestGetEventEffects(entityDbInfo);
        }

        /// <summary>
        /// Nothing is posted when there is no current event or it has no cloud id, because such an
        /// event cannot be queried on the server.
        /// </summary>
        public void RequestGetCurrentEventEffects()
        {
            if (currentEventInfo == null) return;
            if (string.IsNullOrEmpty(currentEventInfo.CloudId)) return;

            _getEventTemplatesCoalescer.Post(new GetRequest(currentEventInfo));
        }

        /// <summary>
        /// This posts without validating the input. Null DbInfo, an empty cloud id and a missing
        /// user are all rejected later, inside ProcessGetEventTemplagesAsync.
        /// </summary>
        public void RequestGetEventEffects(EntityDbInfo eventDb)
        {
            _getEventTemplatesCoalescer.Post(new GetRequest(eventDb));
        }

        private async Task ProcessGetEventTemplagesAsync(GetRequest request, CancellationToken token)
        {
            if (request?.DbInfo == null) return;
            if (string.IsNullOrEmpty(request?.DbInfo?.CloudId)) return;

            if (string.IsNullOrEmpty(_auth.UserId)) return;

            // This builds a version list from all local templates. The request sent below carries
            // only the event cloud id.
            var versions = TemplateRepository.GetAll().Select(x => new EntityVersionCheckModel
            {
                CloudId = x.CloudId,
                VersionNumber = x.ActiveServerVersion
            }).ToList();

            var req = new GetEventTemplatesRequest { EventCloudId = request.DbInfo.CloudId };

            // The user id is captured before the await so the response can be matched to the
            // account that asked for it.
            var requestUserId = _auth.UserId;

            var response = await _apiClientService.SendPostRequest<GetEventTemplatesRequest, GetEventTemplatesResponse>(
                "template/geteventtemplates", req, 60);

            // If the user id changed while the request was in flight, the response belongs to
            // another account. It is dropped before any local rows are touched.
            if (!string.Equals(_auth.UserId, requestUserId, StringComparison.Ordinal))
            {
                Trace.WriteLine("[TENANTGUARD] GetEventTemplates cevabi atildi: istek sirasinda hesap degisti");
                return;
            }

            if (!response.Success)
            {
                return;
            }

            bool anyChanged = false;

            var templates = response.EventTemplates;

            // A successful response with a null list returns here and also skips the gallery
            // refresh requests at the end.
            if (templates is null) return;

            var newTemplateCloudIds = templates.Select(x => x.TemplateCloudId).ToList();

            var oldTemplates = TemplateEventJunctionRepository.GetListByEventLocalId(request.DbInfo.LocalId);

            // Deletion runs only when the server returned at least one template, or when no local
            // junction is marked as existing in the cloud. An empty server list therefore never
            // removes cloud-backed links. Example: the server returns A and B, and the local rows
            // are A and C, both cloud-backed; C is deleted. If the server returns nothing and A is
            // cloud-backed, nothing is deleted.
            if (templates.Count != 0 || !oldTemplates.Any(x => x.IsCloudObjectExist))
            {
                var obsoleteTemplates =
                    oldTemplates.Where(x =>
                            x.IsCloudObjectExist &&
                            x.IsTemplateCloudIdExist &&
                            !newTemplateCloudIds.Contains(x.TemplateCloudId))
                        .ToList();

                foreach (var template in obsoleteTemplates)
                    {
                        DeleteFromEventByTemplateCloudId(template.TemplateCloudId, request.DbInfo.LocalId);
                    }

            }


            // Templates are handled in the server's SortOrder, so any newly added junctions are
            // created in that order.
            foreach (var template in templates.OrderBy(x => x.SortOrder).ToList())
            {
                var junc = TemplateEventJunctionRepository.GetByTemplateAndEventCloudId(template.TemplateCloudId, request.DbInfo.CloudId);

                if (junc.Success)
                {
                    var changed=false;

                    // The server copy wins only when the local row is not newer, compared in UTC.
                    // Example: local 10:05 and server 10:00 means the local name and order are
                    // kept.
                    if (junc.ResponseObject.UpdatedTime.ToUniversalTime() <= template.UpdatedTime.ToUniversalTime())
                    {
                        // Name & Order updaten
                        if (template.Name != null && !template.Name.Equals(junc.ResponseObject.Name))
                        {
                            junc.ResponseObject.Name = template.Name;
                            changed = true;
                        }

                        if (template.SortOrder != junc.ResponseObject.SortOrder)
                        {
                            junc.ResponseObject.SortOrder = template.SortOrder;
                            changed = true;
                        }
                    }

                    // Update is called with false, and the row is marked as pulled. Name or order
                    // changes here do not set anyChanged, so they alone never trigger the
                    // realignment below.
                    if (changed)
                    {
                        TemplateEventJunctionRepository.Update(junc.ResponseObject, false);
                        TemplateEventJunctionRepository.MarkAsPulled(junc.ResponseObject);
                    }
                }
                else
                {
                    // anyChanged is set only when AddTemplateToEvent reports that a junction was
                    // added.
                    if (AddTemplateToEvent(template, request.DbInfo))
                    {
                        anyChanged = true;
                    }
                }
            }

            // Sunucudan dönen sort_order'lar yerel junction satırlarına yansıtılır.
            if (anyChanged)
            {
                // The lookup maps cloud id to server sort order. Empty ids are skipped, and TryAdd
                // keeps the first SortOrder when the server lists the same id twice.
                var cloudOrderLookup = new Dictionary<string, int>();
                foreach (var jt in templates)
                {
                    if (!string.IsNullOrEmpty(jt.TemplateCloudId))
                        cloudOrderLookup.TryAdd(jt.TemplateCloudId, jt.SortOrder);
                }

                // The rows are re-read after the additions above so that new junctions are
                // included. Each row that AlignToCloudOrder returns is saved with Update(jr,
                // true).
                foreach (var jr in JunctionCloudOrder.AlignToCloudOrder(
                             TemplateEventJunctionRepository.GetListByEventLocalId(request.DbInfo.LocalId),
                             x => x.TemplateCloudId,
                             x => x.SortOrder,
                             (x, order) => x.SortOrder = order,
                             cloudOrderLookup))
                {
                    TemplateEventJunctionRepository.Update(jr, true);
                }
            }

            // All three current-event galleries are asked to refresh on every successful, non-null
            // response, whether or not any row changed.
            RequestUpdateCurrentPhotoTemplateGallery();
            RequestUpdateCurrentVideoGifTemplateGallery();
            RequestUpdateCurrentVideoPrintTemplateGallery();
        }
    }
}
