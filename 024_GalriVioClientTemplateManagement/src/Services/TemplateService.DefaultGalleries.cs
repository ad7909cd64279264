using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;
using GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Repositories;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.TemplateManagementLibrary.Core.Models;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.TemplateManagementLibrary.Services;
public partial class TemplateService : INotifyPropertyChanged, ITemplateLayerLookup
{
    #region Logo-Bottom-Left helpers
    /// <summary>
    /// Computes the layer x/y/width/height for a logo anchored to the canvas's
    /// bottom-left corner with LogoMarginPx padding from the left and bottom edges.
    /// The box height is 1/4 of the short canvas edge and the width keeps the
    /// image's aspect ratio.
    /// </summary>
    /// <param name="canvasWidth">Page width in canvas pixels.</param>
    /// <param name="canvasHeight">Page height in canvas pixels.</param>
    /// <param name="imageWidth">Source image width in pixels.</param>
    /// <param name="imageHeight">Source image height in pixels.</param>
    public static (double X, double Y, double Width, double Height) ComputeCornerLogoBox(
        double canvasWidth,
        double canvasHeight,
        double imageWidth,
        double imageHeight)
    {
        // A zero or negative image height gives a square box instead of dividing by zero.
        var imageAspect = imageHeight > 0 ? imageWidth / imageHeight : 1.0;

        // This value is the box height: the short canvas edge times LogoShortEdgeRatio. For a
        // 1200x1800 canvas it is 1200 × LogoShortEdgeRatio.
        var shortCanvas = Math.Min(canvasWidth, canvasHeight) * LogoShortEdgeRatio;

        // The bottom of the box sits LogoMarginPx above the bottom edge. The width follows the
        // image aspect alone and is not bounded by the canvas width.
        return (LogoMarginPx, canvasHeight - shortCanvas - LogoMarginPx, shortCanvas * imageAspect, shortCanvas);
    }
    #endregion


    #region Default Templates

    private async Task ProcessGenerateDefaultTemplageAsync(UpdateRequest request, CancellationToken token)
    {
        // When logged out, _defaultGalleriesLoadedTcs is not completed, so anything awaiting it
        // keeps waiting.
        if (!_auth.IsLoggedIn)
            return;

        await Task.Delay(2000);
        // Load default templates from the repository
        var allDefaultPhotoList = TemplateRepository.GetDefaultPhotoTemplates().ToList();

        // Only the photo list decides this branch. With no photo defaults, video defaults are not
        // loaded here either.
        if (allDefaultPhotoList.Count > 0)
        {
            // Deduplicate by DefaultId
            try
            {
                // Keeps active, non-empty DefaultIds and the first entity per DefaultId in
                // repository order. If this throws, the unfiltered list is used.
                allDefaultPhotoList = allDefaultPhotoList
                    .Where(x => activeDefaultTemplateIds.Contains(x.DefaultId ?? "") && !string.IsNullOrEmpty(x.DefaultId))
                    .GroupBy(x => x.DefaultId)
                    .Select(x => x.First())
                    .ToList();
            }
            catch { }

            // Covers are re-imported before the view models are built from these entities.
            await FixDefaultTemplateCoverImagesAsync(allDefaultPhotoList);

            // Convert all default templates to ViewModels
            var photoVms = allDefaultPhotoList.Select(item => new TemplatePopupViewModel(item)).ToList();

            // Load video default templates
            var allDefaultVideoList = TemplateRepository.GetDefaultVideoTemplates().ToList();
            // Same filter as the photo list, but outside a try, so an exception here ends the
            // method.
            allDefaultVideoList = allDefaultVideoList
                .Where(x => activeDefaultTemplateIds.Contains(x.DefaultId ?? "") && !string.IsNullOrEmpty(x.DefaultId))
                .GroupBy(x => x.DefaultId)
                .Select(x => x.First())
                .ToList();
            await FixDefaultTemplateCoverImagesAsync(allDefaultVideoList);
            var videoVms = allDefaultVideoList.Select(item => new TemplatePopupViewModel(item)).ToList();

            await _uiDispatcher.InvokeAsync(() =>
            {
                DefaultPhotoTemplates.Clear();
                foreach (var vm in photoVms)
                    DefaultPhotoTemplates.Add(vm);
                OnPropertyChanged(nameof(DefaultPhotoTemplates));

                DefaultVideoTemplates.Clear();
                foreach (var vm in videoVms)
                    DefaultVideoTemplates.Add(vm);
                OnPropertyChanged(nameof(DefaultVideoTemplates));
            });

            // Set only after both galleries are filled. TrySetResult lets later runs pass without
            // throwing.
            _defaultGalleriesLoadedTcs.TrySetResult(true);
        }
        else
        {
            // The galleries are left untouched, but waiters on the task source are still released
            // before an update is requested.
            OnPropertyChanged(nameof(DefaultPhotoTemplates));
            OnPropertyChanged(nameof(DefaultVideoTemplates));
            _defaultGalleriesLoadedTcs.TrySetResult(true);

            RequestUpdateDefultTemplates();
        }
    }

    /// <summary>
    /// Rebuilds the default photo and video template galleries from the local repository,
    /// marking the templates that are already attached to the current event.
    /// </summary>
    private async Task ProcessUpdateDefaultTemplageAsync(UpdateRequest request, CancellationToken token)
    {
        if (!_auth.IsLoggedIn)
            return;

        // With no current event, junctions are looked up for local id 0.
        var currentEventLocalId = currentEventInfo?.LocalId ?? 0;
        // Collect the templates associated with this event so they can be marked as added.
        var eventTemplateJunctions = TemplateEventJunctionRepository.GetListByEventLocalId(currentEventLocalId);
        // This holds the event's ready photo template entities. Matching below is by LocalId, not
        // DefaultId.
        var eventPhotoTemplatesDefaultIds = TemplateRepository.GetByLocalIds(eventTemplateJunctions.Select(x => x.TemplateLocalId).ToList())
            .Where(x => x.TemplateType == TemplateType.Photo && !x.NotReadyToUse)
            .ToList();
        var eventVideoTemplatesDefaultIds = TemplateRepository.GetByLocalIds(eventTemplateJunctions.Select(x => x.TemplateLocalId).ToList())
            .Where(x => x.TemplateType == TemplateType.GifVideo && !x.NotReadyToUse)
            .ToList();

        // Load default templates from the repository
        var allDefaultPhotoList = TemplateRepository.GetDefaultPhotoTemplates().ToList();
        // Unlike the generate path, this also drops templates rejected by
        // TemplateLayerCatalog.IsTemplateAllowed, and no covers are re-imported.
        allDefaultPhotoList = allDefaultPhotoList
            .Where(x => activeDefaultTemplateIds.Contains(x.DefaultId ?? "") && !string.IsNullOrEmpty(x.DefaultId) && TemplateLayerCatalog.IsTemplateAllowed(x))
            .GroupBy(x => x.DefaultId)
            .Select(x => x.First())
            .ToList();

        var photoEventIds = eventPhotoTemplatesDefaultIds.Select(x => x.LocalId).ToHashSet();
        var photoVms = allDefaultPhotoList.Select(item =>
        {
            var vm = new TemplatePopupViewModel(item);
            vm.AddedToCurrentEvent = photoEventIds.Contains(item.LocalId);
            return vm;
        }).ToList();

        var allDefaultVideoList = TemplateRepository.GetDefaultVideoTemplates().ToList();
        allDefaultVideoList = allDefaultVideoList
            .Where(x => activeDefaultTemplateIds.Contains(x.DefaultId ?? "") && !string.IsNullOrEmpty(x.DefaultId) && TemplateLayerCatalog.IsTemplateAllowed(x))
            .GroupBy(x => x.DefaultId)
            .Select(x => x.First())
            .ToList();

        var videoEventIds = eventVideoTemplatesDefaultIds.Select(x => x.LocalId).ToHashSet();
        var videoVms = allDefaultVideoList.Select(item =>
        {
            var vm = new TemplatePopupViewModel(item);
            vm.AddedToCurrentEvent = videoEventIds.Contains(item.LocalId);
            return vm;
        }).ToList();

        // Both galleries are replaced on the UI dispatcher so bound views see one consistent swap.
        await _uiDispatcher.InvokeAsync(() =>
        {
            DefaultPhotoTemplates.Clear();
            foreach (var vm in photoVms)
                DefaultPhotoTemplates.Add(vm);
            OnPropertyChanged(nameof(DefaultPhotoTemplates));

            DefaultVideoTemplates.Clear();
            foreach (var vm in videoVms)
                DefaultVideoTemplates.Add(vm);
            OnPropertyChanged(nameof(DefaultVideoTemplates));
        });
    }

    /// <summary>
    /// For each template with a known embedded cover image, re-imports that image from the
    /// embedded resources and points the template's cover image reference at it.
    /// </summary>
    private async Task FixDefaultTemplateCoverImagesAsync(List<TemplateLocalEntity> templates)
    {
        // Entities are changed in place and saved. Templates with no cover mapping stay as they
        // are.
        foreach (var template in templates)
        {
            // Only fix if we have a known cover image resource for this DefaultId
            if (string.IsNullOrEmpty(template.DefaultId) ||
                !defaultTemplateCoverImages.TryGetValue(template.DefaultId, out var coverResourceName))
                continue;

            // Import the image from the embedded resource
            try
            {
                var importResult = await _imageService.ImportFromResources(coverResourceName);
                if (importResult.Success)
                {
                    // Update the template's cover image reference
                    template.CoverImageLocalId = importResult.Image.LocalId;
                    template.LoadedCoverImageLocalId = importResult.Image.LocalId;
                    // The existing aspect ratio is kept unless the imported image has both
                    // dimensions positive.
                    if (importResult.Image.Width > 0 && importResult.Image.Height > 0)
                    {
                        template.AspectRatio = importResult.Image.AspectRatio;
                    }
                    // No changed event is raised for these saves.
                    TemplateRepository.Update(template, skipChangeTracking: true);
                }
            }
            catch
            {
                // If image import fails, leave the template as-is
            }
        }
    }
    #endregion


    #region Create Default Templates

    /// <summary>
    /// Creates the default photo template: a full-page capture layer and a logo layer
    /// spanning the page width along the bottom edge, with an embedded cover image.
    /// </summary>
    private async Task CreateDefaultTemplatePhotoAsync()
    {
        // Import the default logo image
        var logoImportResult = await _imageService.ImportFromResources("yourlogohere.png");
        // If either import fails, no template is inserted. A logo imported before a failed cover
        // import stays imported.
        if (!logoImportResult.Success)
            return;

        var logo = logoImportResult.Image;

        // Import the default cover image
        var coverImportResult = await _imageService.ImportFromResources("template1.jpg");
        if (!coverImportResult.Success)
            return;

        var cover = coverImportResult.Image;

        // The logo keeps its own pixel height and spans the full width, bottom-aligned. A 300 px
        // tall logo gives Y = Size4x6.Height − 300.
        var logoLayer = new BlazorTemplateLayer
        {
            X = 0,
            Y = TemplateSize.Size4x6.Height - logo.Height,
            Width = TemplateSize.Size4x6.Width,
            Height = logo.Height,
            LayerType = "Image",
            ImageLocalId = logo.LocalId,
            ImageCloudId = logo.CloudId,
        };

        var defaultTemplate = new TemplateLocalEntity
        {
            Name = "Default Photo Template",
            DefaultId = "photo1",
            IsDefault = true,
            TemplateType = TemplateType.Photo,
            OutputSize = TemplateSize.Size4x6,
            Layers = new List<BlazorTemplateLayer>
            {
                new BlazorTemplateLayer
                {
                    X = 0,
                    Y = 0,
                    Width = TemplateSize.Size4x6.Width,
                    Height = TemplateSize.Size4x6.Height,
                    LayerType = "Capture",
                },
                // Image Layer - logo along the bottom edge of the page
                logoLayer
            }
        };

        defaultTemplate.CoverImageLocalId = cover.LocalId;
        defaultTemplate.LoadedCoverImageLocalId = cover.LocalId;

        // The handlers are attached after Insert, so they receive the template's LocalId as it
        // stands after insertion.
        TemplateRepository.Insert(defaultTemplate);
        AttachImagePushSyncHandler(logo, defaultTemplate.LocalId);
        AttachImagePushSyncHandler(cover, defaultTemplate.LocalId);

        DefaultPhotoTemplates.Add(new TemplatePopupViewModel(defaultTemplate));
    }
    #endregion
}
