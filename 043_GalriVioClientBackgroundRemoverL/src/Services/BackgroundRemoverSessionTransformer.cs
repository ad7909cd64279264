/*
 * Adapts the background remover result service to the session media-transformer base. A session
 * layer of type BgRemoval or GreenScreen is turned into a run request through
 * BackgroundRemoverRequests.Build, and finished jobs are matched back to that layer by the model
 * type stored in their request. ResolveResultMedia finds the image a job produced and throws
 * NotSupportedException for non-image results. IsHardFailure picks the result codes the base
 * treats as hard failures.
 */
using GalriVio.BackgroundRemoverLibrary.Core.Enums;
using GalriVio.BackgroundRemoverLibrary.Core.Models.Api;
using GalriVio.BackgroundRemoverLibrary.Core.Models;
using GalriVio.BackgroundRemoverLibrary.Core.Models.Dto;
using GalriVio.Client.BackgroundRemoverLibrary.Models.Entities;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.BackgroundRemoverLibrary.Services;

/// <summary>
/// Background Removal + Green Screen aynı process'ten gelen iki layer
/// tipidir; ikisi de kendi result entity'lerinde Request'i saklar.
/// </summary>
public sealed class BackgroundRemoverSessionTransformer
    : SessionMediaTransformerBase<
        BackgroundRemoverGenerateResultLocalEntity,
        BackgroundRemoverGenerateResultDto,
        BackgroundRemoverGenerateRunRequest,
        BackgroundRemoverResultCode,
        ChromeKeyParameters,
        BackgroundRemoverModel>
{
    /// <summary>
    /// AiLayer and GreenScreenLayer are constants, so this array holds their values even though
    /// they are declared below it. The strings must match the Key values registered in
    /// AddBackgroundRemoverServices.
    /// </summary>
    private static readonly string[] Layers = new[] { AiLayer, GreenScreenLayer };
    private const string AiLayer = "BgRemoval";
    private const string GreenScreenLayer = "GreenScreen";

    private readonly BackgroundRemoverResultService _service;
    private readonly ImageProcessorLocalService _images;

    public BackgroundRemoverSessionTransformer(
        BackgroundRemoverResultService service,
        ImageProcessorLocalService images)
        : base(service, images)
    {
        _service = service;
        _images = images;
    }

    public override string Key => "backgroundremover";
    public override IReadOnlyCollection<string> LayerTypes => Layers;
    public override string HardFailureSessionCode => "BackgroundRemoverError";
    public override string ErrorTitleKey => "BackgroundRemoverErrorTitle";
    protected override string LogTag => "BGREMOVER";

    protected override BackgroundRemoverGenerateRunRequest BuildRequest(
        MediaTransformersBaseLibrary.Models.Session.ISessionLayer layer)
        => BackgroundRemoverRequests.Build(layer);

    protected override bool BelongsToLayer(
        BackgroundRemoverGenerateResultLocalEntity job, string layerType)
    {
        // İki layer tipi de aynı service'ten şekilleniyor; iş tipini
        // (AiModel vs GreenScreen) request'ten ayıklıyoruz.
        var jobType = job.Request?.Data?.Type;
        // A job with a null Request or Data has a null jobType and matches neither layer; an
        // unknown layerType also yields false.
        return layerType switch
        {
            AiLayer => jobType == BackgroundRemoverModelType.AiRemover,
            GreenScreenLayer => jobType == BackgroundRemoverModelType.ChromeKeyRemover,
            _ => false,
        };
    }

    /// <summary>
    /// Only these two codes count as hard failures; every other code, including ResultNotFound,
    /// returns false.
    /// </summary>
    protected override bool IsHardFailure(BackgroundRemoverResultCode code)
        => code == BackgroundRemoverResultCode.TaskFailed
           || code == BackgroundRemoverResultCode.GenerationFailedUnexpected;

    protected override MediaLocalEntity? ResolveResultMedia(
        BackgroundRemoverGenerateResultLocalEntity job)
    {
        // Chroma-key jobs are resolved without checking ProcessStatus: media is returned as soon
        // as the stored entity has a positive ResultMediaLocalId or a non-empty
        // ResultMediaCloudId.
        if (job.Request?.Data?.Type == BackgroundRemoverModelType.ChromeKeyRemover)
        {
            // The entity is read again by LocalId so that ids stored in the repository after job
            // was captured are seen. When the repository returns null, the passed job is used
            // instead.
            var current = _service.ResultRepository.GetById(job.LocalId) ?? job;

            if (current.ResultMediaLocalId <= 0 && string.IsNullOrEmpty(current.ResultMediaCloudId))
                return null;

            if (current.ResultMediaType != MediaType.Image)
                throw new NotSupportedException("Chrome Key VIDEO DESTEKLENMİYOR");

            // A positive local id takes precedence. For example, ResultMediaLocalId 12 is looked
            // up directly, while 0 with a cloud id falls back to GetByCloudId and returns its
            // ResponseObject.
            return current.ResultMediaLocalId > 0
                ? _images.Repository.GetById(current.ResultMediaLocalId)
                : _images.Repository.GetByCloudId(current.ResultMediaCloudId).ResponseObject;
        }

        // AI jobs return null until ProcessStatus is Completed, and after that they are resolved
        // only by ResultMediaCloudId.
        if (job.ProcessStatus != ProcessLocalResultStatus.Completed)
            return null;

        if (job.ResultMediaType != MediaType.Image)
            throw new NotSupportedException("AI Background VIDEO DESTEKLENMİYOR");

        return _images.Repository.GetByCloudId(job.ResultMediaCloudId).ResponseObject;
    }
}
