/*
 * Adapts a shared cloud sync base to face swap results by supplying its result codes, timing
 * limits and the two server calls. The repository and result service it exposes both come from the
 * injected FaceSwapResultService. Creating a result posts the entity's stored request to
 * "faceswap/generateresult", and polling posts the entity's CloudId to "faceswap/getresult". Each
 * server response is copied into the base's own response types.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Repositories;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models;
using GalriVio.FaceSwapLibrary.Core.Models.Api;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace GalriVio.Client.FaceSwapLibrary.Services;

public class FaceSwapResultCloudSyncService : MediaTransformerResultBaseCloudSyncService<FaceSwapGenerateResultLocalEntity, FaceSwapGenerateResultDto, FaceSwapGenerateRunRequest, FaceSwapResultCode, FaceSwapGenerateInputParameters, FaceSwapTargetDtoModel>
{
    /// <summary>
    /// Fixed estimate in seconds; GetEstimatedGenerationTimeSeconds returns it for every entity
    /// regardless of its content.
    /// </summary>
    public const int EstimatedGenerationTimeSeconds = 15;

    private readonly FaceSwapResultService _resultService;
    protected override BaseMediaTransformerResultService<FaceSwapGenerateResultLocalEntity, FaceSwapGenerateResultDto, FaceSwapGenerateRunRequest, FaceSwapResultCode, FaceSwapGenerateInputParameters, FaceSwapTargetDtoModel> ResultService => _resultService;
    protected override MediaTransformerResultRepository<FaceSwapGenerateResultLocalEntity, FaceSwapGenerateResultDto, FaceSwapGenerateRunRequest, FaceSwapResultCode, FaceSwapGenerateInputParameters, FaceSwapTargetDtoModel> ResultRepository => _resultService.ResultRepository;
    /// <summary>
    /// ResultNotFound doubles as the not-found code, matching FaceSwapResultService.
    /// </summary>
    protected override FaceSwapResultCode NotFoundResultCode => FaceSwapResultCode.ResultNotFound;
    public FaceSwapResultCloudSyncService(FaceSwapResultService resultService, ILogger<FaceSwapResultCloudSyncService> logger, IApiClientService apiClientService, IAuthReadOnly authService)
        : base(logger, apiClientService, authService)
    {
        // ResultService and ResultRepository both read _resultService, so it is assigned before
        // InitializeResultSync is called.
        _resultService = resultService;
        InitializeResultSync();
    }

    protected override FaceSwapResultCode TimeoutResultCode => FaceSwapResultCode.GenerationTimedOut;
    protected override FaceSwapResultCode GenerationFailedResultCode => FaceSwapResultCode.GenerateRunFailed;

    /// <summary>
    /// Only Success and Pending count as non-failure; every other code, including
    /// GenerationTimedOut and ResultNotFound, does not.
    /// </summary>
    protected override bool IsNonFailureCode(FaceSwapResultCode code)
        => code == FaceSwapResultCode.Success || code == FaceSwapResultCode.Pending;

    /// <summary>
    /// Only these three codes are terminal failures; GenerationTimedOut, ResultNotFound, Success
    /// and Pending are not in this set.
    /// </summary>
    protected override bool IsTerminalFailureCode(FaceSwapResultCode code)
        => code == FaceSwapResultCode.GenerateRunFailed
        || code == FaceSwapResultCode.RequestIsNotValid
        || code == FaceSwapResultCode.TransformerNotSupportAudio;

    protected override double GetEstimatedGenerationTimeSeconds(FaceSwapGenerateResultLocalEntity entity)
        => FaceSwapResultCloudSyncService.EstimatedGenerationTimeSeconds;

    /// <summary>
    /// Takes the larger of the fixed estimate and the request's own estimate (0 when Request is
    /// null), then scales it by GiveUpFactor; for example, 15 and 40 give 40 * GiveUpFactor, and a
    /// null Request gives 15 * GiveUpFactor.
    /// </summary>
    protected override double GetGiveUpSeconds(FaceSwapGenerateResultLocalEntity entity, double estimatedSeconds)
        => Math.Max(estimatedSeconds, (double)(entity.Request?.EstimatedGenerationTimeSeconds ?? 0)) * GiveUpFactor;

    protected override async Task<GenerateCreateResponse> SendGenerateRequestAsync(FaceSwapGenerateResultLocalEntity entity)
    {
        // The stored Request is posted as-is, and the response's Success, StatusCode, ResultCode,
        // Message and GenerateResult are passed positionally to the base response.
        var creationResult = await ApiClientService.SendPostRequest<FaceSwapGenerateRunRequest, FaceSwapGenerateRunResponse>(
            "faceswap/generateresult", entity.Request);
        return new GenerateCreateResponse(
            creationResult.Success,
            creationResult.StatusCode,
            creationResult.ResultCode,
            creationResult.Message,
            creationResult.GenerateResult);
    }

    protected override async Task<GetResultPollingResponse> SendGetResultRequestAsync(FaceSwapGenerateResultLocalEntity entity)
    {
        // Polls by CloudId only. When FaceSwapResult is null, Completed and Success both become
        // false and the message becomes null, while the outer Success and ResultCode still pass
        // through.
        var resultResult = await ApiClientService.SendPostRequest<FaceSwapGenerateGetResultRequest, FaceSwapGenerateGetResultResponse>(
            "faceswap/getresult",
            new FaceSwapGenerateGetResultRequest { ResultEntityCloudId = entity.CloudId });
        return new GetResultPollingResponse(
            resultResult.Success,
            resultResult.FaceSwapResult?.Completed ?? false,
            resultResult.FaceSwapResult?.Success ?? false,
            resultResult.FaceSwapResult?.Message,
            resultResult.FaceSwapResult,
            resultResult.ResultCode);
    }
}
