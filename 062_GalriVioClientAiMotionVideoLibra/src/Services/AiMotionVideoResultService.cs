/*
 * Gives the shared result-service base its AI motion video repository, its Success and
 * ResultNotFound codes, and a video processor service. It also ties media deletion to results.
 * When either the image or the video processor repository raises its permanent-delete event, the
 * deleted item's CloudId is passed to the base OnMediaPermanentlyDeleted.
 */
using GalriVio.AiMotionVideoLibrary.Core.Enums;
using GalriVio.AiMotionVideoLibrary.Core.Models;
using GalriVio.AiMotionVideoLibrary.Core.Models.Api;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.AiMotionVideoLibrary.Repositories;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;

namespace GalriVio.Client.AiMotionVideoLibrary.Services;

public class AiMotionVideoResultService
 : BaseMediaTransformerResultService<AiMotionVideoGenerateResultLocalEntity, AiMotionVideoGenerateResultDto, AiMotionVideoGenerateRunRequest, AiMotionVideoResultCode, AiMotionVideoGenerateInputParameters, AiMotionVideoDtoModel>, IMediaTransformerResultService
{
    readonly AiMotionVideoResultRepository _resultRepository;
    /// <summary>
    /// Passed to the base constructor and also kept here so its Repository's delete event can be
    /// subscribed.
    /// </summary>
    readonly IVideoProcessorService _videoProcessorLocalService;
    readonly ImageProcessorLocalService _imageService;

    /// <summary>
    /// Returns the concrete repository type, and the cloud sync service reads it through this
    /// property as the generic repository.
    /// </summary>
    public override AiMotionVideoResultRepository ResultRepository => _resultRepository;
    public override AiMotionVideoResultCode NotFoundResultCode => AiMotionVideoResultCode.ResultNotFound;
    public override AiMotionVideoResultCode SuccessResultCode => AiMotionVideoResultCode.Success;

    public AiMotionVideoResultService(AiMotionVideoResultRepository resultRepository, IVideoProcessorService videoProcessorLocalService, ImageProcessorLocalService imageService)
     : base(videoProcessorLocalService)
    {
        _resultRepository = resultRepository;
        _videoProcessorLocalService = videoProcessorLocalService;
        _imageService = imageService;
        // Both handlers call the base method explicitly and forward only the CloudId, so image and
        // video deletions reach the same handler whichever repository raised them.
        _imageService.Repository.EntityLocalIdPermanantlyDeleted += (sender, e) => base.OnMediaPermanentlyDeleted(e.CloudId);
        _videoProcessorLocalService.Repository.EntityLocalIdPermanantlyDeleted += (sender, e) => base.OnMediaPermanentlyDeleted(e.CloudId);
    }
}
