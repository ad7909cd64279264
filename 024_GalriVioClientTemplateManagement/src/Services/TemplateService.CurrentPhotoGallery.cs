/*
 * Creates the built-in default templates and keeps the current event's photo template gallery in
 * step with the local database. Each default-template builder imports two bundled images, stores a
 * template entity whose layers point at them, attaches image push-sync handlers and adds a popup
 * view model to the default photo or video list. The request methods record a junction id in a
 * concurrent dictionary and post an UpdateRequest to a coalescer.
 * ProcessUpdateCurrentPhotoTemplatesGalleryAsync drains that dictionary, reads junctions and
 * templates, updates the total and pending counts, then patches the observable collection on the
 * UI dispatcher.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Services;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.TemplateManagementLibrary.Core.Models;
using GalriVio.TemplateManagementLibrary.Core.Models.Dto;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using static GalriVio.Client.ImageProcessorLibrary.Services.ImageProcessorLocalService;

namespace GalriVio.Client.TemplateManagementLibrary.Services
{
    public partial class TemplateService : INotifyPropertyChanged, ITemplateLayerLookup
    {
        /// <summary>
        /// Builds the 360 video default. Either resource import can fail, and both are checked
        /// before anything is stored, so a failed import leaves no template behind. The result has
        /// a full-canvas Capture layer under a logo strip, is typed GifVideo and goes only into
        /// DefaultVideoTemplates.
        /// </summary>
        private async Task CreateDefaultTemplate360VideoAsync()
        {
            var logoImportResult = await _imageService.ImportFromResources("yourlogohere.png");
            if (!logoImportResult.Success)
                return;
            var defaultLogoImageLocal = logoImportResult.Image;

            var coverImportResult = await _imageService.ImportFromResources("templatevideo1.jpg");
            if (!coverImportResult.Success)
                return;
            var defaultCoverImageLocal = coverImportResult.Image;

            // Create the default template
            var defaultTemplate = new TemplateLocalEntity
            {
                Name = "Default 360 Video Template",
                DefaultId = "video3601",
                IsDefault = true,
                TemplateType = TemplateType.GifVideo,
                OutputSize = TemplateSize.Size4x6,
                Layers = new List<BlazorTemplateLayer>
                {
                    new()
                    {
                        // The logo layer below spans the full width and sits on the bottom edge,
                        // with Y set to canvas height minus logo height. For example, a canvas
                        // height of 1800 and a logo height of 300 give Y = 1500, so the strip
                        // covers rows 1500 to 1799.
                        X = 0, Y = 0,
                        Width = TemplateSize.Size4x6.Width,
                        Height = TemplateSize.Size4x6.Height,
                        LayerType = "Capture"
                    },
                    new()
                    {
                        X = 0,
                        Y = TemplateSize.Size4x6.Height - defaultLogoImageLocal.Height,
                        Width = TemplateSize.Size4x6.Width, Height = defaultLogoImageLocal.Height,
                        LayerType = "Image",
                        ImageLocalId = defaultLogoImageLocal.LocalId,
                        ImageCloudId = defaultLogoImageLocal.CloudId
                    },
                },
                LoadedCoverImageLocalId = defaultCoverImageLocal.LocalId,
                CoverImageLocalId = defaultCoverImageLocal.LocalId
            };

            // Insert runs before the handlers are attached, so the LocalId passed to them is read
            // after the template has been stored.
            TemplateRepository.Insert(defaultTemplate);

            // Both imported images are linked to this template's LocalId for push sync: the logo
            // used by the Image layer and the cover image.
            AttachImagePushSyncHandler(defaultLogoImageLocal, defaultTemplate.LocalId);
            AttachImagePushSyncHandler(defaultCoverImageLocal, defaultTemplate.LocalId);

            // Only the video default list receives this template, which matches its GifVideo type.
            DefaultVideoTemplates.Add(new TemplatePopupViewModel(defaultTemplate));

        }
        /// <summary>
        /// TemplateType is Photo although the first layer is "AiVideo". This places the template
        /// with the photo defaults and lets the Photo filter in the photo gallery pick it up.
        /// </summary>
        private async Task CreateDefaultTemplateAIVideoAsync()
        {

            // The same build sequence as the 360 builder, but the first layer is AiVideo and the
            // cover resource is template1.jpg.
            var logoImportResult = await _imageService.ImportFromResources("yourlogohere.png");
            if (!logoImportResult.Success)
                return;
            var defaultLogoImageLocal = logoImportResult.Image;

            var coverImportResult = await _imageService.ImportFromResources("template1.jpg");
            if (!coverImportResult.Success)
                return;
            var defaultCoverImageLocal = coverImportResult.Image;

            // Create the default template
            var defaultTemplate = new TemplateLocalEntity
            {
                Name = "Default AI Video Template",
                DefaultId = "aivideo1",
                IsDefault = true,
                TemplateType = TemplateType.Photo,
                OutputSize = TemplateSize.Size4x6,
                Layers = new List<BlazorTemplateLayer>
                {
                    new()
                    {
                        X = 0, Y = 0,
                        Width = TemplateSize.Size4x6.Width,
                        Height = TemplateSize.Size4x6.Height,
                        LayerType = "AiVideo"
                    },
                    new()
                    {
                        X = 0,
                        Y = TemplateSize.Size4x6.Height - defaultLogoImageLocal.Height,
                        Width = TemplateSize.Size4x6.Width, Height = defaultLogoImageLocal.Height,
                        LayerType = "Image",
                        ImageLocalId = defaultLogoImageLocal.LocalId,
                        ImageCloudId = defaultLogoImageLocal.CloudId
                    },
                },
                LoadedCoverImageLocalId = defaultCoverImageLocal.LocalId,
                CoverImageLocalId = defaultCoverImageLocal.LocalId
            };

            TemplateRepository.Insert(defaultTemplate);

            AttachImagePushSyncHandler(defaultLogoImageLocal, defaultTemplate.LocalId);
            AttachImagePushSyncHandler(defaultCoverImageLocal, defaultTemplate.LocalId);

            // The view model goes into DefaultPhotoTemplates, following the Photo TemplateType
            // rather than the AiVideo layer.
            DefaultPhotoTemplates.Add(new TemplatePopupViewModel(defaultTemplate));

        }
        /// <summary>
        /// Same sequence again, with a BgRemoval base layer. CoverImageLocalId and
        /// LoadedCoverImageLocalId are listed in the opposite order here, which changes nothing
        /// because both get the same id.
        /// </summary>
        private async Task CreateDefaultTemplateAIBgRemovalAsync()
        {
            var logoImportResult = await _imageService.ImportFromResources("yourlogohere.png");
            if (!logoImportResult.Success)
                return;
            var defaultLogoImageLocal = logoImportResult.Image;

            var coverImportResult = await _imageService.ImportFromResources("template1.jpg");
            if (!coverImportResult.Success)
                return;
            var defaultCoverImageLocal = coverImportResult.Image;

            // Create the default template
            var defaultTemplate = new TemplateLocalEntity
            {
                Name = "Default AI BG Removal Template",
                DefaultId = "aibgremoval1",
                IsDefault = true,
                TemplateType = TemplateType.Photo,
                OutputSize = TemplateSize.Size4x6,
                Layers = new List<BlazorTemplateLayer>
                {
                    new()
                    {
                        X = 0, Y = 0,
                        Width = TemplateSize.Size4x6.Width,
                        Height = TemplateSize.Size4x6.Height,
                        LayerType = "BgRemoval"
                    },                   
                    new()
                    {
                        X = 0,
                        Y = TemplateSize.Size4x6.Height - defaultLogoImageLocal.Height,
                        Width = TemplateSize.Size4x6.Width, Height = defaultLogoImageLocal.Height,
                        LayerType = "Image",
                        ImageLocalId = defaultLogoImageLocal.LocalId,
                        ImageCloudId = defaultLogoImageLocal.CloudId
                    },
                },
                CoverImageLocalId = defaultCoverImageLocal.LocalId,
                LoadedCoverImageLocalId = defaultCoverImageLocal.LocalId
            };

            TemplateRepository.Insert(defaultTemplate);

            AttachImagePushSyncHandler(defaultLogoImageLocal, defaultTemplate.LocalId);
            AttachImagePushSyncHandler(defaultCoverImageLocal, defaultTemplate.LocalId);

            DefaultPhotoTemplates.Add(new TemplatePopupViewModel(defaultTemplate));

        }

        /// <summary>
        /// The default juncId of -1 marks a full refresh, because processing forces every item when
        /// ForceChangeId is below zero. The caller-info parameters are not used in the body.
        /// </summary>
        public void RequestUpdateCurrentPhotoTemplateGallery(int juncId = -1,
        [CallerMemberName] string _caller = "",
        [CallerLineNumber] int _line = 0)
        {
            // TryAdd ignores an id that is already queued, so repeated requests for one junction
            // leave one entry. The stored value 0 is never read; only the keys matter.
            _ = updateCurrentPhotoTemplateGalleryForceIds.TryAdd(juncId, 0);
            _updateCurrentPhotoTemplateGalleryCoalescer.Post(new UpdateRequest(juncId));
        }
        /// <summary>
        /// Returns without doing anything when no user is logged in or no current event is set. In
        /// that case the queued force ids stay in the dictionary for a later pass.
        /// </summary>
        private async Task ProcessUpdateCurrentPhotoTemplatesGalleryAsync(UpdateRequest request, CancellationToken token)
        {

            if (!_auth.IsLoggedIn)
            {
                return;
            }
            if (currentEventInfo == null)
            {
                return;
            }

            // Taken before the templates are read; an id queued after this stays for the next pass.
            var forceIds = updateCurrentPhotoTemplateGalleryForceIds.Keys.Where(id => updateCurrentPhotoTemplateGalleryForceIds.TryRemove(id, out _)).ToHashSet();

            // Any event mode other than Offline allows templates that need the internet.
            var eventMode = _settingsService.GetValue<EventModeSetting>("EventMode");
            IsInternetRequiredTemplatesAllowed = eventMode != EventModeSetting.Offline;

            // -------------------------------------------------------
            // 1. Load data — all reads done before touching any UI state
            // -------------------------------------------------------
            var junctionEntityLocalsOfCurrentEvent = TemplateEventJunctionRepository
                .GetListByEventLocalId(currentEventInfo?.LocalId ?? -1);

            // Junctions are sorted by SortOrder. Later FirstOrDefault lookups on this list
            // therefore return the lowest-ordered junction for a template.
            var newJuncListOrderedOfCurrentEvent = junctionEntityLocalsOfCurrentEvent
                .OrderBy(x => x.SortOrder)
                .ToList();

            var templateLocalIds = newJuncListOrderedOfCurrentEvent
                .Select(x => x.TemplateLocalId)
                .ToList();

            // The full template entities for every junction of the event, of any type and
            // readiness.
            var templateEntityLocalsOfCurrentEvent = TemplateRepository
                .GetByLocalIds(templateLocalIds)
                .ToList();

            // Only Photo templates not flagged NotReadyToUse are shown. The rest show up only in
            // the pending count.
            var readyPhotoTemplateList = templateEntityLocalsOfCurrentEvent
                .Where(x => x.TemplateType == TemplateType.Photo && !x.NotReadyToUse)
                .ToList();

            // Maps each template to its smallest SortOrder. For example, if one template has
            // junctions with orders 4 and 2, it maps to 2, so duplicate junctions do not split its
            // position.
            var sortJuncListOrderedLookup = newJuncListOrderedOfCurrentEvent
                .GroupBy(j => j.TemplateLocalId)
                .ToDictionary(g => g.Key, g => g.Min(x => x.SortOrder));

            // A ready template with no entry in the lookup gets int.MaxValue and therefore sorts
            // after every template that has a junction.
            var orderedNewTemplateList = readyPhotoTemplateList.OrderBy(t =>
                    sortJuncListOrderedLookup.TryGetValue(t.LocalId, out var order) ? order : int.MaxValue)
                .ToList();

            // This second query filters on EffectiveTemplateType, not TemplateType, and ignores
            // NotReadyToUse. The total count therefore includes templates that are not yet ready.
            var photoTypeTemplateIds = TemplateRepository
                .GetByLocalIds(
                    newJuncListOrderedOfCurrentEvent
                        .Select(x => x.TemplateLocalId).ToList())
                .Where(x => x.EffectiveTemplateType == TemplateType.Photo)
                .Select(x => x.LocalId)
                .ToHashSet();

            // Distinct makes a template with several junctions count once.
            PhotoTemplateTotalCount = newJuncListOrderedOfCurrentEvent
                .Where(j => photoTypeTemplateIds.Contains(j.TemplateLocalId))
                .Select(j => j.TemplateLocalId)
                .Distinct()
                .Count();

            // For example, a total of 5 with 3 ready templates gives 2 pending. Math.Max keeps the
            // value at 0 when the ready list is larger than the total, which can happen because
            // the two lists are filtered on different type properties.
            PendingPhotoTemplateCount = Math.Max(0, PhotoTemplateTotalCount - orderedNewTemplateList.Count);

            // -------------------------------------------------------
            // 2. Diff / patch on UI thread
            //
            //    Rules:
            //    - Junction ID can change (repository swaps IDs on conflict) → set JunctionTemplateEvent
            //    - Items already in place only get their properties re-applied on a forced update
            //    - Move/Insert/RemoveAt only when the template identity at that index changed
            // -------------------------------------------------------
            await _uiDispatcher.InvokeAsync(() =>
            {
                // A snapshot taken before any Move, Insert or RemoveAt. Existing view models are
                // looked up here, while their current positions are read from the live collection.
                var originalList = PhotoCaptureTemplatesOfCurrentEvent.ToList();
                // idx is the next slot to fill. After the loop, every entry at idx or beyond is
                // stale.
                int idx = 0;

                foreach (var newItem in orderedNewTemplateList)
                {
                    // Reading from the SortOrder-ordered list picks the lowest-ordered junction
                    // for the template.
                    var junc = newJuncListOrderedOfCurrentEvent
                        .FirstOrDefault(x => x.TemplateLocalId == newItem.LocalId);

                    // A template with no junction is skipped without advancing idx, so it takes no
                    // slot.
                    if (junc == null)
                        continue;

                    // ForceChange: junction was re-saved or a full refresh was requested
                    bool forceUpdate = forceIds.Contains(junc.LocalId) || request.ForceChangeId < 0;

                    // The in-place shortcut applies only when the collection already has the
                    // target length. That equality also keeps the index at idx valid. When the
                    // lengths differ, every item goes through the move or insert path below, even
                    // if it is already in position.
                    if (PhotoCaptureTemplatesOfCurrentEvent.Count == orderedNewTemplateList.Count &&
                        PhotoCaptureTemplatesOfCurrentEvent[idx].Template.LocalId == newItem.LocalId)
                    {
                        // --- In place, just update junction reference if ID changed ---
                        if (junc.LocalId != PhotoCaptureTemplatesOfCurrentEvent[idx].JunctionTemplateEvent.LocalId)
                            PhotoCaptureTemplatesOfCurrentEvent[idx].JunctionTemplateEvent = junc;

                        // Unforced in-place items keep their old properties. A forced item also
                        // gets its Template object replaced and its visual change notification
                        // raised.
                        if (forceUpdate)
                        {
                            PhotoCaptureTemplatesOfCurrentEvent[idx].Favorite    = newItem.Favorite;
                            PhotoCaptureTemplatesOfCurrentEvent[idx].OrderId     = idx;
                            PhotoCaptureTemplatesOfCurrentEvent[idx].Template    = newItem;
                            PhotoCaptureTemplatesOfCurrentEvent[idx].Disabled    = IsTemplateDisabled(newItem);
                            PhotoCaptureTemplatesOfCurrentEvent[idx].SetVisualPropertiesChanged();
                        }

                        idx++;
                        continue;
                    }

                    // --- Template identity mismatch (search, reorder, newly placed) ---
                    var existing = originalList
                        .FirstOrDefault(x => x.Template.LocalId == newItem.LocalId);

                    // An item found in the snapshot is moved to idx and always has its properties
                    // re-applied, whether or not the update was forced. Its Template object is not
                    // replaced.
                    if (existing != null)
                    {
                        // Already in the list — move to correct position, update junction
                        int from = PhotoCaptureTemplatesOfCurrentEvent.IndexOf(existing);
                        // The guard skips the Move when the item is no longer in the live
                        // collection. The lines that follow then act on whatever item is at idx.
                        if (from >= 0)
                            PhotoCaptureTemplatesOfCurrentEvent.Move(from, idx);

                        if (junc.LocalId != PhotoCaptureTemplatesOfCurrentEvent[idx].JunctionTemplateEvent.LocalId)
                            PhotoCaptureTemplatesOfCurrentEvent[idx].JunctionTemplateEvent = junc;

                        PhotoCaptureTemplatesOfCurrentEvent[idx].Favorite = newItem.Favorite;
                        PhotoCaptureTemplatesOfCurrentEvent[idx].OrderId  = idx;
                        PhotoCaptureTemplatesOfCurrentEvent[idx].Disabled = IsTemplateDisabled(newItem);
                        PhotoCaptureTemplatesOfCurrentEvent[idx].SetVisualPropertiesChanged();

                        idx++;
                    }
                    else
                    {
                        // --- Brand new template not yet in the collection ---
                        var capturedJunc = junc;
                        // The new view model captures the junction in capturedJunc, so UpdateDb
                        // always writes that junction, on a thread-pool task. AddedToCurrentEvent
                        // is computed before the insert, so this new view model is not part of the
                        // check.
                        var vm = new TemplateCurrentEventViewModel(newItem, junc)
                        {
                            Disabled            = IsTemplateDisabled(newItem),
                            AddedToCurrentEvent = PhotoCaptureTemplatesOfCurrentEvent
                                .Any(x => x.LocalId == newItem.LocalId),
                            OrderId = idx,
                            UpdateDb = () => Task.Run(() => TemplateEventJunctionRepository.Update(capturedJunc, false))
                        };

                        // Math.Min keeps the insert position within the collection's bounds. When
                        // the collection is shorter than idx, the item is appended instead.
                        PhotoCaptureTemplatesOfCurrentEvent.Insert(
                            Math.Min(idx, PhotoCaptureTemplatesOfCurrentEvent.Count), vm);
                        idx++;
                    }
                }

                // Trim trailing stale entries
                while (PhotoCaptureTemplatesOfCurrentEvent.Count > idx)
                    PhotoCaptureTemplatesOfCurrentEvent.RemoveAt(
                            PhotoCaptureTemplatesOfCurrentEvent.Count - 1);

                // A single notification for the whole collection property, raised after all moves,
                // inserts and trims are done.
                OnPropertyChanged(nameof(PhotoCaptureTemplatesOfCurrentEvent));
            });
        }


        /// <summary>
        /// The video print gallery counterpart. It has its own force-id dictionary and its own
        /// coalescer, and the same -1 full-refresh default.
        /// </summary>
        public void RequestUpdateCurrentVideoPrintTemplateGallery(int juncId = -1,
        [CallerMemberName] string _caller = "",
        [CallerLineNumber] int _line = 0)
        {
            _ = updateCurrentVideoTemplateGalleryForceIds.TryAdd(juncId, 0);
            _updateCurrentVideoPrintTemplateGalleryCoalescer.Post(new UpdateRequest(juncId));
        }
    }
}
