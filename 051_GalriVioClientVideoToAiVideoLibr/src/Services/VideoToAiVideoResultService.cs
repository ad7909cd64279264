/*
 * Plugs the video-to-AI-video result repository and result codes into the generic media
 * transformer result service, which does the work; the video processor service is passed on to the
 * base class.
 */
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;
using GalriVio.Client.VideoToAiVideoLibrary.Repositories;
using GalriVio.VideoToAiVideoLibrary.Core.Enums;
using GalriVio.VideoToAiVideoLibrary.Core.Models;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Api;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

namespace GalriVio.Client.VideoToAiVideoLibrary.Services;

/// <summary>
/// Result service for video-to-AI-video runs. The result media is a video, and permanent deletions
/// of images and videos close the matching result as not found.
/// </summary>
public class VideoToAiVideoResultService
    : BaseMediaTransformerResultService<VideoToAiVideoGenerateResultLocalEntity, VideoToAiVideoGenerateResultDto, VideoToAiVideoGenerateRunRequest, VideoToAiVideoResultCode, VideoToAiVideoGenerateInputParameters, VideoToAiVideoDtoModel>, IMediaTransformerResultService
{
    readonly VideoToAiVideoResultRepository _resultRepository;

    public override VideoToAiVideoResultRepository ResultRepository => _resultRepository;
    /// <summary>
    /// ResultNotFound is used for a missing result, apart from the VideoToAiVideoNotFound code the
    /// sync service uses for the effect itself.
    /// </summary>
    public override VideoToAiVideoResultCode NotFoundResultCode => VideoToAiVideoResultCode.ResultNotFound;
    public override VideoToAiVideoResultCode SuccessResultCode => VideoToAiVideoResultCode.Success;

    public VideoToAiVideoResultService(VideoToAiVideoResultRepository resultRepository, IVideoProcessorService videoProcessorLocalService, ImageProcessorLocalService imageService)
        : base(videoProcessorLocalService)
    {
        // Image and video repositories both report permanent deletions by cloud id, and both are
        // routed to the base OnMediaPermanentlyDeleted, so a deleted image and a deleted video are
        // handled the same way.
        _resultRepository = resultRepository;
        imageService.Repository.EntityLocalIdPermanantlyDeleted += (sender, e) => OnMediaPermanentlyDeleted(e.CloudId);
        videoProcessorLocalService.Repository.EntityLocalIdPermanantlyDeleted += (sender, e) => OnMediaPermanentlyDeleted(e.CloudId);
    }
}
