/*
 * Plugs the video-to-AI-video types into the generic media-transformer result sync. A result
 * entity's run request goes to the generate endpoint, and the job is then polled through the
 * get-result endpoint by the entity's cloud id. Each typed response is repacked into the base's
 * generic response records. The result service is the one shared dependency: it supplies both the
 * repository and the service object the base class works through. The overrides classify result
 * codes as non-failure or terminal, and name the codes used for not-found, timeout and generation
 * failure.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Repositories;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.VideoToAiVideoLibrary.Models.Entities;
using GalriVio.VideoToAiVideoLibrary.Core;
using GalriVio.VideoToAiVideoLibrary.Core.Enums;
using GalriVio.VideoToAiVideoLibrary.Core.Models;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Api;
using GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.VideoToAiVideoLibrary.Services;

/// <summary>
/// Sends video-to-AI-video jobs to the server (generateresult) and polls for their result
/// (getresult). Each override below supplies one type-specific piece of the generic sync.
/// </summary>
public class VideoToAiVideoResultCloudSyncService
    : MediaTransformerResultBaseCloudSyncService<VideoToAiVideoGenerateResultLocalEntity, VideoToAiVideoGenerateResultDto, VideoToAiVideoGenerateRunRequest, VideoToAiVideoResultCode, VideoToAiVideoGenerateInputParameters, VideoToAiVideoDtoModel>
{
    /// <summary>
    /// The only state this class adds. ResultRepository and ResultService both read from it, so the
    /// sync works on the repository that the result service itself holds.
    /// </summary>
    readonly VideoToAiVideoResultService _resultService;

    protected override MediaTransformerResultRepository<VideoToAiVideoGenerateResultLocalEntity, VideoToAiVideoGenerateResultDto, VideoToAiVideoGenerateRunRequest, VideoToAiVideoResultCode, VideoToAiVideoGenerateInputParameters, VideoToAiVideoDtoModel> ResultRepository => _resultService.ResultRepository;

    protected override BaseMediaTransformerResultService<VideoToAiVideoGenerateResultLocalEntity, VideoToAiVideoGenerateResultDto, VideoToAiVideoGenerateRunRequest, VideoToAiVideoResultCode, VideoToAiVideoGenerateInputParameters, VideoToAiVideoDtoModel> ResultService => _resultService;

    /// <summary>
    /// These three codes are handed to the generic base for its not-found, timeout and
    /// generation-failed cases. TaskFailed is also listed as terminal in IsTerminalFailureCode.
    /// </summary>
    protected override VideoToAiVideoResultCode NotFoundResultCode => VideoToAiVideoResultCode.ResultNotFound;
    protected override VideoToAiVideoResultCode TimeoutResultCode => VideoToAiVideoResultCode.Timeout;
    protected override VideoToAiVideoResultCode GenerationFailedResultCode => VideoToAiVideoResultCode.TaskFailed;
    /// <summary>
    /// The wait between get-result polls is fixed at five seconds for this result type.
    /// </summary>
    protected override TimeSpan ResultPollInterval => TimeSpan.FromSeconds(5);

    /// <summary>
    /// Every dependency except the result service goes to the base class.
    /// </summary>
    public VideoToAiVideoResultCloudSyncService(VideoToAiVideoResultService resultService, ILogger<VideoToAiVideoResultCloudSyncService> logger, IApiClientService apiClientService, IAuthReadOnly authService)
        : base(logger, apiClientService, authService)
    {
        _resultService = resultService;
        // Keep this after the field assignment: ResultRepository and ResultService read
        // _resultService.
        InitializeResultSync();
    }

    /// <summary>
    /// A job still processing or waiting for its result is not a failure.
    /// </summary>
    protected override bool IsNonFailureCode(VideoToAiVideoResultCode code) =>
        code == VideoToAiVideoResultCode.Success
        || code == VideoToAiVideoResultCode.Processing
        || code == VideoToAiVideoResultCode.WaitingForResult;

    /// <summary>
    /// Failures the server will not recover from by polling again.
    /// </summary>
    protected override bool IsTerminalFailureCode(VideoToAiVideoResultCode code) =>
        code == VideoToAiVideoResultCode.TaskFailed
        || code == VideoToAiVideoResultCode.GenerateRunFailed
        || code == VideoToAiVideoResultCode.ProcessTimeout
        || code == VideoToAiVideoResultCode.ContentRejected;

    /// <summary>
    /// The request's estimate for its model and length, or the DTO's default without a request.
    /// </summary>
    protected override double GetEstimatedGenerationTimeSeconds(VideoToAiVideoGenerateResultLocalEntity entity)
        => entity.Request?.EstimatedGenerationTimeSeconds ?? VideoToAiVideoDtoModel.EstimatedGenerationTimeSeconds;

    /// <summary>
    /// Sends the entity's stored Request as it is, so the run request must already be set on the
    /// entity before generation is sent.
    /// </summary>
    protected override async Task<GenerateCreateResponse> SendGenerateRequestAsync(VideoToAiVideoGenerateResultLocalEntity entity)
    {
        var response = await ApiClientService.SendPostRequest<VideoToAiVideoGenerateRunRequest, VideoToAiVideoGenerateRunResponse>(
            VideoToAiVideoEndPoints.GenerateResult, entity.Request, 60);
        // Repacks the typed response into the base's generic record and keeps GenerateResult as
        // the payload. Success, status code, result code and message pass through unchanged.
        return new GenerateCreateResponse(response.Success, response.StatusCode, response.ResultCode, response.Message, response.GenerateResult);
    }

    /// <summary>
    /// Maps one poll onto GetResultPollingResponse. The outer Success tells whether the call itself
    /// succeeded, while Completed and Success come from the result DTO.
    /// </summary>
    protected override async Task<GetResultPollingResponse> SendGetResultRequestAsync(VideoToAiVideoGenerateResultLocalEntity entity)
    {
        // The poll names the job only by the entity's cloud id. SetParameters copies that id from
        // the server's result DTO, so polling relies on a result that has already been stored.
        var response = await ApiClientService.SendPostRequest<VideoToAiVideoGenerateGetResultRequest, VideoToAiVideoGenerateGetResultResponse>(
            VideoToAiVideoEndPoints.GetResult,
            new VideoToAiVideoGenerateGetResultRequest { ResultEntityCloudId = entity.CloudId },
            60);
        // A response without a result reads as not completed and not succeeded.
        return new GetResultPollingResponse(
            response.Success,
            response.VideoToAiVideoResult?.Completed ?? false,
            response.VideoToAiVideoResult?.Success ?? false,
            response.VideoToAiVideoResult?.Message,
            response.VideoToAiVideoResult,
            response.ResultCode);
    }
}
