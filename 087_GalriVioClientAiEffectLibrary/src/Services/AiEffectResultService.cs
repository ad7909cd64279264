/*
 * Provides the AI-effect repository and result codes to the generic media-transformer result
 * service. The image service goes to the base constructor, and its repository's permanent-deletion
 * event is forwarded to the base class's handler.
 */
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models;
using GalriVio.AiEffectLibrary.Core.Models.Api;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.AiEffectLibrary.Repositories;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;

namespace GalriVio.Client.AiEffectLibrary.Services;

public class AiEffectResultService
    : BaseMediaTransformerResultService<
        AiEffectGenerateResultLocalEntity,
        AiEffectGenerateResultDto,
        AiEffectGenerateRunRequest,
        AiEffectResultCode,
        AiEffectGenerateInputParameters,
        AiEffectDtoModel>, IMediaTransformerResultService
{
    private readonly AiEffectResultRepository _resultRepository;
    private readonly ImageProcessorLocalService _imageService;

    /// <summary>
    /// The override returns the concrete AiEffectResultRepository type, so callers of this class
    /// get the specific repository without casting.
    /// </summary>
    public override AiEffectResultRepository ResultRepository => _resultRepository;

    public override AiEffectResultCode NotFoundResultCode => AiEffectResultCode.ResultEntityNotFound;

    public override AiEffectResultCode SuccessResultCode => AiEffectResultCode.Success;

    public AiEffectResultService(AiEffectResultRepository resultRepository, ImageProcessorLocalService imageService) : base(imageService)
    {
        _resultRepository = resultRepository;
        _imageService = imageService;
        // Every permanent deletion raised by the image repository passes only the event's CloudId
        // to OnMediaPermanentlyDeleted in the base class.
        _imageService.Repository.EntityLocalIdPermanantlyDeleted += (sender, e) =>
        {
            OnMediaPermanentlyDeleted(e.CloudId);
        };
    }
}
