/*
 * Keeps one client-side template service's gallery counters, repositories, service dependencies
 * and refresh coalescers. It reacts to a remotely deleted image by removing that image's cloud id
 * from local templates. Templates that are still being pulled are cleaned first, through their
 * staging copy, and then stored templates lose the id from their cover and layers. Another method
 * detaches a local template from its cloud record so it can be created again. Licence, credit and
 * internet checks decide whether a template or layer type is locked or disabled.
 */
using GalriVio.BaseClassLibrary.Core.Interfaces;
using GalriVio.Client.ApiClientLibrary;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.AudioProcessorLibrary.Interfaces;
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.LocalDatabaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Services;
using GalriVio.TemplateManagementLibrary.Core.Models;
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Text.Json;

namespace GalriVio.Client.TemplateManagementLibrary.Services
{
    public partial class TemplateService
    : INotifyPropertyChanged,
    GalriVio.Client.MediaTransformersBaseLibrary.Interfaces.ITemplateLayerLookup
    {
        /// <summary>
        /// Each gallery has a total and a pending count. The setters are private, so only this
        /// class changes them.
        /// </summary>
        public int PhotoTemplateTotalCount { get; private set; }
        public int PendingPhotoTemplateCount { get; private set; }
        public int VideoPrintTemplateTotalCount { get; private set; }
        public int PendingVideoPrintTemplateCount { get; private set; }
        public int VideoGifTemplateTotalCount { get; private set; }
        public int PendingVideoGifTemplateCount { get; private set; }

        public int EditorPhotoTemplateTotalCount { get; private set; }
        public int PendingEditorPhotoTemplateCount { get; private set; }

        public int EditorVideoGifTemplateTotalCount { get; private set; }
        public int PendingEditorVideoGifTemplateCount { get; private set; }

        /// <summary>
        /// Shared by every method here. The cleanup methods read and write template entities only
        /// through this repository.
        /// </summary>
        private readonly TemplateRepository _templateRepository;
        public TemplateRepository TemplateRepository => _templateRepository;

        private readonly TemplateEventJunctionRepository _templateEventJunctionRepository;
        public TemplateEventJunctionRepository TemplateEventJunctionRepository => _templateEventJunctionRepository;

        /// <summary>
        /// Synctimizde durum temizelemesi ugrasdan oldugumuzdan server tarafta yok can cloudId suan offline oakan icin uniqe klist olamdiigindan create ederken yanli dolu olarak yolyayordu 
        /// siliyorum clintan
        /// </summary>
        public void InvalidatePhantomCloudIdForRecreate(int localId)
        {
            // A missing template, or one without a CloudId, is left as it is. Otherwise the cloud
            // id, server version and server timestamp are cleared together and the status returns
            // to LocalOnly, so no server link is left behind.
            var t = _templateRepository.GetById(localId);
            if (t == null || string.IsNullOrEmpty(t.CloudId)) return;
            t.CloudId = null;
            t.ActiveServerVersion = 0;
            t.ActiveServerUpdatedAtUtc = default;
            t.CurrentSyncStatus = SyncStatus.LocalOnly;
            _templateRepository.Update(t);
        }

        public void OnImageRemoteDeleted(string imageCloudId)
        {
            // A null or empty id returns at once, before any repository query.
            if (string.IsNullOrEmpty(imageCloudId)) return;

            // The staging cleanup runs first and catches its own exceptions, so a failure there
            // never stops the cleanup of stored templates below.
            ClearStagingImageReference(imageCloudId);

            try
            {
                // The set merges both lookups. A template whose cover and one of its layers both
                // use the deleted image is processed only once.
                var affected = new System.Collections.Generic.HashSet<int>();
                foreach (var t in _templateRepository.GetByCoverImageCloudId(imageCloudId))
                    affected.Add(t.LocalId);
                foreach (var t in _templateRepository.GetCachedByLayerImageCloudId(imageCloudId))
                    affected.Add(t.LocalId);
                if (affected.Count == 0) return;

                foreach (var localId in affected)
                {
                    // Each template is read again by id, and edits are made on that entity rather
                    // than on the query results. A template that no longer exists is skipped.
                    var m = _templateRepository.GetById(localId);
                    if (m == null) continue;

                    bool changed = false;
                    if (m.CoverImageCloudId == imageCloudId) { m.CoverImageCloudId = null; changed = true; }
                    if (m.LoadedCoverImageCloudId == imageCloudId) { m.LoadedCoverImageCloudId = null; changed = true; }

                    bool layerChanged = false;
                    // Null Layers counts as an empty list. A matching layer also has its
                    // ImageLocalId reset to 0 along with its cloud id.
                    foreach (var layer in m.Layers ?? new List<GalriVio.Client.TemplateManagementLibrary.Models.Blazor.BlazorTemplateLayer>())
                    {
                        if (layer.ImageCloudId == imageCloudId)
                        {
                            layer.ImageCloudId = null;
                            layer.ImageLocalId = 0;
                            layerChanged = true;
                        }
                    }

                    if (changed || layerChanged)
                    {
                        // The two branches pass different flags to Update. Any cover change takes
                        // the false branch, even when layers also changed. The true branch runs
                        // only when layers alone changed.
                        if (changed)
                            _templateRepository.Update(m, false);
                        else
                        {
                            // Only a Synced template gets a new ContentHash from its cleared
                            // layers. Templates in any other status keep their existing hash.
                            if (m.CurrentSyncStatus == SyncStatus.Synced)
                                m.ContentHash = m.ComputeContentHash();
                            _templateRepository.Update(m, true);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Works on the staging settings of templates that the repository reports as pulling with
        /// this image. It clears the staging cover, the loaded cover and any layer ImageCloudId
        /// that matches. Unlike stored layers, staging layers carry no local id to reset.
        /// </summary>
        private void ClearStagingImageReference(string imageCloudId)
        {
            try
            {
                foreach (var tpl in _templateRepository.GetPullingByStagingImageCloudId(imageCloudId))
                {
                    var t = _templateRepository.GetById(tpl.LocalId);
                    // GetById can return null if the template vanished after the query. The
                    // null-conditional then yields null staging and the loop skips it.
                    var staging = t?.StagingSettings;
                    if (staging == null) continue;

                    bool changed = false;
                    if (staging.CoverImageCloudId == imageCloudId) { staging.CoverImageCloudId = null; changed = true; }
                    if (staging.LoadedCoverImageCloudId == imageCloudId) { staging.LoadedCoverImageCloudId = null; changed = true; }
                    foreach (var layer in staging.Layers ?? new List<GalriVio.TemplateManagementLibrary.Core.Models.TemplateLayerDto>())
                    {
                        if (layer.ImageCloudId == imageCloudId) { layer.ImageCloudId = null; changed = true; }
                    }
                    if (changed)
                    {
                        // t is non-null here because staging was non-null. Saving happens before
                        // CheckMediasPulled, so the media check sees the cleared references.
                        _templateRepository.Update(t!, true);
                        System.Diagnostics.Trace.WriteLine($"[OrphanCleanup] Template localId={t!.LocalId} '{t.Name}' sunucu kopyasindaki imageCloudId={imageCloudId} temizlendi -> medyalar yeniden degerlendiriliyor");
                        CheckMediasPulled(t.LocalId);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the exception type and message and are not rethrown. This
                // keeps OnImageRemoteDeleted running.
                System.Diagnostics.Trace.WriteLine($"[OrphanCleanup] Template: staging temizligi FAILED imageCloudId={imageCloudId}: {ex.GetType().Name} {ex.Message}");
            }
        }

        private readonly ILogger<TemplateService> _logger;

        private readonly IUserDialogNotifier _userDialogNotifier;
        private readonly ImageProcessorLocalService _imageService;
        private readonly IVideoProcessorService _videoService;
        private readonly IUiDispatcher _uiDispatcher;
        private readonly ISettingsService _settingsService;
        private readonly IAuthReadOnly _auth;
        private readonly EventSyncPolicy _syncPolicy;
        private readonly IApiClientService _apiClientService;
        private readonly TemplateRender _templateRender;
        private readonly IDeviceLicenseInfoManager? _licenseManager;

        /// <summary>
        /// Starts empty.
        /// </summary>
        private readonly List<EventTypeDefaultTemplateInfo> _eventTypeTemplates = new();

        /// <summary>
        /// Volatile, so a thread reading the current event info sees the latest reference assigned
        /// by another thread, without a lock.
        /// </summary>
        private volatile UserDataLibrary.Models.EntityDbInfo? currentEventInfo;
        private readonly LatestWinsCoalescer<UpdateRequest> _updateCurrentPhotoTemplateGalleryCoalescer;
        private readonly LatestWinsCoalescer<UpdateRequest> _updateCurrentVideoPrintTemplateGalleryCoalescer;
        private readonly LatestWinsCoalescer<UpdateRequest> _updateCurrentVideoGifTemplateGalleryCoalescer;

        /// <summary>
        /// Both values are milliseconds: a 1,000 ms quiet period and a 10,000 ms upper bound.
        /// </summary>
        private const int GalleryQuietMs = 1000;
        private const int GalleryMaxWaitMs = 10_000;

        private readonly GalleryRefreshGate _allLocalPhotoTemplatesDebouncer;
        private readonly GalleryRefreshGate _allLocalVideoTemplatesDebouncer;
        private readonly GalleryRefreshGate _allLocalVideoGifTemplatesDebouncer;
        private readonly GalleryRefreshGate _editorPhotoTemplatesDebouncer;
        private readonly GalleryRefreshGate _editorVideoGifTemplatesDebouncer;

        private readonly LatestWinsCoalescer<UpdateRequest> _updateAllLocalPhotoTemplatesCoalescer;
        private readonly LatestWinsCoalescer<UpdateRequest> _updateAllLocalVideoTemplatesCoalescer;
        private readonly LatestWinsCoalescer<UpdateRequest> _updateAllLocalVideoGifTemplatesCoalescer;

        private readonly LatestWinsCoalescer<OrderChangeRequest> _templatesOfEventOrderChangeCoalescer;
        private readonly LatestWinsCoalescer<UpdateRequest> _updateDefaultTemplatesCoalescer;
        private readonly LatestWinsCoalescer<UpdateRequest> _generateDefaultTemplatesCoalescer;
        private readonly LatestWinsCoalescer<UpdateRequest> _getOwnTemplatesCoalescer;
        private readonly LatestWinsCoalescer<UpdateRequest> _getEditorTemplatesCoalescer;
        private readonly LatestWinsCoalescer<UpdateRequest> _updateEditorPhotoTemplatesCoalescer;
        private readonly LatestWinsCoalescer<UpdateRequest> _updateEditorVideoGifTemplatesCoalescer;
        private readonly LatestWinsCoalescer<GetRequest> _getEventTemplatesCoalescer;

        /// <summary>
        /// Builds a new list on every read, so a caller that changes the returned list does not
        /// affect later reads.
        /// </summary>
        private List<string> activeDefaultTemplateIds
        {
            get
            {
                return new List<string>() { "photo1","photovideo1", "photomulti1", "photofaceswap1", "photoeffect1","photofaceswap2","photoeffect2" , "greenscreen1", "video3601", "aivideo1", "aibgremoval1","glambot1" };
            }
        }

            private const double borderPixel = 40;
        public const string WizardLogoResourceName = "defaultlogo.png";
        public const double LogoMarginPx = 50;
        private const double LogoShortEdgeRatio = 0.25;

        private int _prewarmRunning;

        private const int CoverMaxWidth = 1024;
        private const int CoverMaxHeight = 2048;

        private const string CoverFingerprintSchema = "cover-fp-v3";

        /// <summary>
        /// A public read-only view of the internal internet permission flag.
        /// </summary>
        public bool InternetRequiredTemplatesAllowed => IsInternetRequiredTemplatesAllowed;

        /// <summary>
        /// A template with no CloudId is always allowed. Otherwise it is allowed unless its cloud
        /// id is in the not-allowed editor set.
        /// </summary>
        private bool IsEditorTemplateAllowed(TemplateLocalEntity x) => string.IsNullOrEmpty(x.CloudId) || !_notAllowedEditorTemplateCloudIds!.Contains(x.CloudId);

        /// <summary>
        /// Kredi / İnternet / lisans engeli — liste ekranlarında maske yerine tıklamada bloklayıp info/satın alma açmak için.
        /// </summary>
        private bool IsTemplateDisabled(TemplateLocalEntity t)
        {
            // The checks run in order: credits, internet, then plan. For example, a template that
            // needs internet while internet templates are not allowed returns true without
            // reaching the licence check.
            if (!IsCreditConsumingTemplatesAllowed && t.IsRequiredCredits) return true;
            if (!IsInternetRequiredTemplatesAllowed && t.IsRequiredInternet) return true;
            return IsTemplatePlanLocked(t);
        }

        public bool IsLayerTypePlanLocked(string layerType)
        {
            // With no licence manager, no layer type is reported as locked.
            if (_licenseManager == null) return false;
            return !GalriVio.Client.MediaTransformersBaseLibrary.Services.LayerFeatureGate.IsLayerAllowed(layerType, _licenseManager);
        }

        public bool IsTemplatePlanLocked(TemplateLocalEntity t)
        {
            // A null template, null Layers or a missing licence manager all mean "not locked".
            // Otherwise the template is locked as soon as FirstMissingFeature finds any of its
            // layer types not covered by the licence, for example one unlicensed layer among
            // several allowed ones.
            if (_licenseManager == null || t?.Layers == null) return false;
            return GalriVio.Client.MediaTransformersBaseLibrary.Services.LayerFeatureGate
                .FirstMissingFeature(t.Layers.Select(l => l.LayerType), _licenseManager) != null;
        }
    }
}
