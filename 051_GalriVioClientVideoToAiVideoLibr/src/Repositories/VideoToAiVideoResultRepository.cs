/*
 * Binds the shared media transformer result repository to the video-to-AI-video result, run
 * request, result code, input parameter and DTO types. The only code of its own is the name of the
 * collection it stores in.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.VideoToAiVideoLibrary.Core.Enums;
using GalriVio.VideoToAiVideoLibrary.Core.Models;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Api;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;
using GalriVio.Client.MediaTransformersBaseLibrary.Repositories;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;

namespace GalriVio.Client.VideoToAiVideoLibrary.Repositories;

public class VideoToAiVideoResultRepository : MediaTransformerResultRepository<VideoToAiVideoGenerateResultLocalEntity, VideoToAiVideoGenerateResultDto, VideoToAiVideoGenerateRunRequest, VideoToAiVideoResultCode, VideoToAiVideoGenerateInputParameters, VideoToAiVideoDtoModel>
{
    private const string CollectionName = "VideoToAiVideoResults";

    /// <summary>
    /// Passes the fixed collection name and the auth object to the base constructor; all storage
    /// and lookup behavior comes from the base class.
    /// </summary>
    public VideoToAiVideoResultRepository(IAuthReadOnly auth)
        : base(CollectionName, auth)
    {
    }
}
