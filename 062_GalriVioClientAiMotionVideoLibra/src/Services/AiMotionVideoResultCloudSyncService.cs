/*
 * Specializes the shared cloud-sync base for AI motion video results by supplying the result
 * codes, timing values and two HTTP calls it needs. It takes its repository and result service
 * from the injected AiMotionVideoResultService. A generation starts by posting the entity's stored
 * request to aimotionvideo/generateresult. Progress is then read by posting the entity's CloudId
 * to aimotionvideo/getresult. Both typed replies are mapped into generic response records, so the
 * base handles them without knowing the AI motion video types.
 */
using GalriVio.AiMotionVideoLibrary.Core.Enums;
using GalriVio.AiMotionVideoLibrary.Core.Models;
using GalriVio.AiMotionVideoLibrary.Core.Models.Api;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.ApiClientLibrary.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Enums;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Repositories;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Helpers;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.AiMotionVideoLibrary.Services;

public class AiMotionVideoResultCloudSyncService
 : MediaTransformerResultBaseCloudSyncService<AiMotionVideoGenerateResultLocalEntity, AiMotionVideoGenerateResultDto, AiMotionVideoGenerateRunRequest, AiMotionVideoResultCode, AiMotionVideoGenerateInputParameters, AiMotionVideoDtoModel>
{
    /// <summary>
    /// Backs both the ResultRepository and ResultService overrides, which read it on every access,
    /// so it must be set before anything in the base touches them.
    /// </summary>
    readonly AiMotionVideoResultService _resultService;
    protected override MediaTransformerResultRepository<AiMotionVideoGenerateResultLocalEntity, AiMotionVideoGenerateResultDto, AiMotionVideoGenerateRunRequest, AiMotionVideoResultCode, AiMotionVideoGenerateInputParameters, AiMotionVideoDtoModel> ResultRepository { get => _resultService.ResultRepository; }
    protected override AiMotionVideoResultCode NotFoundResultCode { get => AiMotionVideoResultCode.ResultNotFound; }

    public AiMotionVideoResultCloudSyncService(AiMotionVideoResultService resultService, ILogger<AiMotionVideoResultCloudSyncService> logger, IApiClientService apiClientService, IAuthReadOnly authService)
     : base(logger, apiClientService, authService)
    {
        _resultService = resultService;
        // Called only after _resultService is assigned, so the overridden ResultRepository and
        // ResultService are not null if this call reaches them.
        InitializeResultSync();
    }

    /// <summary>
    /// Reported when the wait for a result runs out on the client side, kept apart from
    /// NotFoundResultCode and the failure codes.
    /// </summary>
    protected override AiMotionVideoResultCode TimeoutResultCode { get => AiMotionVideoResultCode.AiMotionVideoResultCloudSyncService_GenerateResult_LocalTimeout; }
    protected override double InitialWaitFactor { get => 0.5; }
    /// <summary>
    /// Fixed 5-second interval used by the base as the polling period for getresult.
    /// </summary>
    protected override TimeSpan ResultPollInterval { get => TimeSpan.FromSeconds(5); }


    protected override BaseMediaTransformerResultService<AiMotionVideoGenerateResultLocalEntity, AiMotionVideoGenerateResultDto, AiMotionVideoGenerateRunRequest, AiMotionVideoResultCode, AiMotionVideoGenerateInputParameters, AiMotionVideoDtoModel> ResultService { get => _resultService; }
    protected override AiMotionVideoResultCode GenerationFailedResultCode { get => AiMotionVideoResultCode.TaskFailed; }
    /// <summary>
    /// Processing and another-request-already-running are grouped with Success and
    /// None as non-failure codes.
    /// </summary>
    protected override bool IsNonFailureCode(AiMotionVideoResultCode code) =>
     code == AiMotionVideoResultCode.Success ||
     code == AiMotionVideoResultCode.None ||
     code == AiMotionVideoResultCode.Processing ||
     code == AiMotionVideoResultCode.AiMotionVideoCloudSyncService_OtherRequestAlreadyRunning;

    /// <summary>
    /// Only these two codes count as terminal failures. Codes in neither this set nor
    /// IsNonFailureCode, such as ResultNotFound or the local timeout code, belong to neither group.
    /// </summary>
    protected override bool IsTerminalFailureCode(AiMotionVideoResultCode code) =>
     code == AiMotionVideoResultCode.TaskFailed ||
     code == AiMotionVideoResultCode.AiMotionVideoCloudSyncService_ResultIsError;

    /// <summary>
    /// Uses the estimate stored on the run request and falls back to 50 seconds when Request is
    /// null. An entity whose request estimates 80 yields 80, and one with no request yields 50.
    /// </summary>
    protected override double GetEstimatedGenerationTimeSeconds(AiMotionVideoGenerateResultLocalEntity entity)
        => entity.Request?.EstimatedGenerationTimeSeconds ?? 50;

    protected override async Task<GenerateCreateResponse> SendGenerateRequestAsync(AiMotionVideoGenerateResultLocalEntity entity)
    {
        // The stored request is sent unchanged, so the server receives the inputs recorded on the
        // entity.
        AiMotionVideoGenerateRunRequest request = entity.Request;
        AiMotionVideoGenerateRunResponse response = await ApiClientService.SendPostRequest<AiMotionVideoGenerateRunRequest, AiMotionVideoGenerateRunResponse>(
         endpoint: "aimotionvideo/generateresult",
         request,
         TimeoutSeconds: 60
     );
        // Copies the typed reply field by field into the generic record the base class works with.
        return new GenerateCreateResponse(
         Success: response.Success,
         StatusCode: response.StatusCode,
         ResultCode: response.ResultCode,
         Message: response.Message,
         GenerateResult: response.GenerateResult
     );
    }

    protected override async Task<GetResultPollingResponse> SendGetResultRequestAsync(AiMotionVideoGenerateResultLocalEntity entity)
    {
        // Only the entity's CloudId is sent, so polling depends on the cloud id already set for
        // this entity.
        AiMotionVideoGenerateGetResultResponse response = await ApiClientService.SendPostRequest<AiMotionVideoGenerateGetResultRequest, AiMotionVideoGenerateGetResultResponse>(
         endpoint: "aimotionvideo/getresult",
         request: new AiMotionVideoGenerateGetResultRequest
         {
             ResultEntityCloudId = entity.CloudId
         },
         TimeoutSeconds: 60
     );
        // ApiSuccess reflects the call itself, while GenerationSuccess reflects the job. If the
        // reply has no AiMotionVideoResult, Completed and GenerationSuccess become false and
        // Message becomes null, so a missing result reads as not yet completed.
        return new GetResultPollingResponse(
         ApiSuccess: response.Success,
         Completed: response.AiMotionVideoResult?.Completed ?? false,
         GenerationSuccess: response.AiMotionVideoResult?.Success ?? false,
         Message: response.AiMotionVideoResult?.Message,
         Result: response.AiMotionVideoResult,
         ResultCode: response.ResultCode
     );
    }
}
