/*
 * Connects background removal to the layer editor for two layer types, the AI remover and green
 * screen. It maps each layer type to a gallery collection and to an action whose flags say when
 * the action is shown. RunAsync loads the input image, builds a run request, waits for the image
 * to be cloud-ready, then creates a result through the result service and awaits its completion
 * callback. Layer type names are matched ignoring case.
 */
using System.Collections.ObjectModel;
using GalriVio.BackgroundRemoverLibrary.Core.Enums;
using GalriVio.BackgroundRemoverLibrary.Core.Models.Api;
using GalriVio.Client.BackgroundRemoverLibrary.Models.Entities;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.LayerEditor;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;

namespace GalriVio.Client.BackgroundRemoverLibrary.Services;

/// <summary>
/// Layer preview for background removal (<c>BgRemoval</c>) and green screen
/// (<c>GreenScreen</c>).
/// </summary>
public sealed class BackgroundRemoverLayerPreviewProvider : ILayerPreviewProvider
{
    private static readonly string[] Types = [BackgroundRemoverRequests.AiLayer, BackgroundRemoverRequests.GreenScreenLayer];

    /// <summary>
    /// Hidden after a gallery pick and after a run, unlike the green-screen action, which is
    /// visible in all four cases.
    /// </summary>
    private static readonly LayerPreviewAction AiAction = new()
    {
        LabelKey = "RemoveBackground", LoadingKey = "RemovingBackground",
        VisibleAfterGallery = false, VisibleAfterUpload = true, VisibleAfterCamera = true,
        VisibleAfterRun = false
    };

    private static readonly LayerPreviewAction GreenScreenAction = new()
    {
        LabelKey = "RemoveBackground", LoadingKey = "RemovingBackground",
        VisibleAfterGallery = true, VisibleAfterUpload = true, VisibleAfterCamera = true,
        VisibleAfterRun = true
    };

    /// <summary>
    /// Shown after gallery and upload only.
    /// </summary>
    private static readonly LayerPreviewAction Utility = new()
    {
        LabelKey = "RemoveBackground", LoadingKey = "RemovingBackground",
        VisibleAfterGallery = true, VisibleAfterUpload = true, VisibleAfterCamera = false,
        VisibleAfterRun = false
    };

    private readonly BackgroundRemoverResultService _service;
    private readonly ImageProcessorLocalService _images;

    public BackgroundRemoverLayerPreviewProvider(
        BackgroundRemoverResultService service, ImageProcessorLocalService images)
    {
        _service = service;
        _images = images;
    }

    public IReadOnlyCollection<string> LayerTypes => Types;

    public LayerPreviewAction? UtilityAction => Utility;

    /// <summary>
    /// Returns null for any other layer type, including null.
    /// </summary>
    public ObservableCollection<IGalleryItemBase>? GetGallery(string layerType) => Is(layerType, BackgroundRemoverRequests.AiLayer)
        ? _service.AllBgRemoverResults
        : Is(layerType, BackgroundRemoverRequests.GreenScreenLayer)
            ? _service.AllGreenScreenResults
            : null;

    public LayerPreviewAction? GetAction(string layerType) => Is(layerType, BackgroundRemoverRequests.AiLayer)
        ? AiAction
        : Is(layerType, BackgroundRemoverRequests.GreenScreenLayer) ? GreenScreenAction : null;

    /// <summary>
    /// Returns null when the layer type has no action, and carries over the item's media id and
    /// file type.
    /// </summary>
    public LayerPreviewSelection? SelectGalleryItem(string layerType, IGalleryItemBase item)
    {
        var action = GetAction(layerType);
        if (action is null)
        {
            return null;
        }

        return new LayerPreviewSelection
        {
            MediaLocalId = item.MediaLocalId,
            FileType = item.FileType,
            InputMediaLocalId = null,
            ActionVisible = action.VisibleAfterGallery
        };
    }

    public async Task<LayerPreviewResult> RunAsync(LayerPreviewRequest request, CancellationToken cancellationToken = default)
    {
        // A missing image fails with a message before any request is built.
        var image = _images.GetByLocalId(request.InputImageLocalId)?.ResponseObject;
        if (image is null)
        {
            return LayerPreviewResult.Fail("Image not found.");
        }

        // Utility runs always use the AI remover, whatever the layer; otherwise Build returns null
        // for unknown layer types, which fails without a message.
        var runRequest = request.IsUtility ? BackgroundRemoverRequests.AiRemover()
            : BackgroundRemoverRequests.Build(request.Layer);
        if (runRequest is null)
        {
            return LayerPreviewResult.Fail();
        }

        // The wait comes before the result entity is created.
        await LayerPreviewRunner.WhenCloudReadyAsync(image, cancellationToken).ConfigureAwait(false);

        var result = _service.GenerateResult(-1);
        _service.SetRequest(result, runRequest);
        _service.SetInputImage(result, image);

        // Completes when the service reports the finished entity through the callback.
        var finished = await LayerPreviewRunner.RunAsync<BackgroundRemoverGenerateResultLocalEntity>(
            callback => _service.RunResult(result, callback), cancellationToken).ConfigureAwait(false);

        // Any code other than Success counts as a failure.
        return finished.ResultCode == BackgroundRemoverResultCode.Success
            ? LayerPreviewResult.Ok(finished.ResultMediaLocalId)
            : LayerPreviewResult.Fail("Background removal failed.");
    }

    public string? CreateDefaultSettingsJson(string layerType) => null;

    /// <summary>
    /// Null for the first argument gives false.
    /// </summary>
    private static bool Is(string? a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}
