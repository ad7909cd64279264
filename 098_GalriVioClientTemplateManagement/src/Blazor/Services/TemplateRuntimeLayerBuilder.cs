/*
 * Turns one stored template into a runtime canvas. It looks the template up by local id and maps
 * each stored layer to a runtime layer. Where a layer has them, it attaches an image source and a
 * video stream URL. It then wraps the layers with the canvas size, template type and background
 * CSS. Bad input, a missing template, no layers, a non-positive size or any thrown error all give
 * null instead of a partial canvas.
 */
namespace GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.Services;

using System.Collections.Generic;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;

/// <summary>
/// Resolves template rows and associated media into runtime-ready layer data.
/// </summary>
public sealed class TemplateRuntimeLayerBuilder
{
    private readonly TemplateService _templateService;
    private readonly BlazorMediaHelperService _mediaHelper;

    public TemplateRuntimeLayerBuilder
    (
        TemplateService templateService,
        BlazorMediaHelperService mediaHelper
    )
    {
        _templateService = templateService;
        _mediaHelper = mediaHelper;
    }

    public TemplateRuntimeCanvas? Build(int templateLocalId)
    {
        // Ids of zero or below, such as 0, return null before any repository call.
        if (templateLocalId <= 0)
            return null;

        try
        {
            // A null service, repository or template makes this null, which the next check turns
            // into a null result.
            var template = _templateService
                ?.TemplateRepository
                ?.GetById(templateLocalId);

            if (template?.Layers == null || template.Layers.Count == 0)
                return null;

            // A size such as 800 by 0 is rejected.
            if (template.CanvasWidth <= 0 || template.CanvasHeight <= 0)
                return null;

            var runtimeLayers = new List<TemplateLayer>(template.Layers.Count);

            foreach (var entityLayer in template.Layers)
            {
                var runtimeLayer = TemplateLayerMapper.FromBlazorEntityLayer(entityLayer);

                // The service picks the image from both the template and the layer; null leaves
                // ImageData as the mapper set it.
                ImageLocalEntity? image =
                    _templateService?.ResolveLayerImage(template, entityLayer);

                if (image != null)
                {
                    runtimeLayer.ImageData = _mediaHelper.GetMediaSrc
                    (
                        image.LocalId,
                        FileType.Image,
                        ImageVariantType.Original
                    );
                }

                // Only positive video ids get a stream URL, and a layer can carry both image and
                // video data.
                if (entityLayer.VideoLocalId > 0)
                {
                    runtimeLayer.VideoData =
                        _mediaHelper.GetVideoStreamUrl(entityLayer.VideoLocalId);
                }

                runtimeLayers.Add(runtimeLayer);
            }

            // The background falls back to white when the template has no background color.
            return new TemplateRuntimeCanvas
            (
                runtimeLayers,
                template.CanvasWidth,
                template.CanvasHeight,
                template.EffectiveTemplateType,
                template.BackgroundColor?.ToCssBackground() ?? "#FFFFFF"
            );
        }
        catch
        {
            // Any exception from lookup, mapping or media resolution gives the same null as a
            // missing template.
            return null;
        }
    }
}
