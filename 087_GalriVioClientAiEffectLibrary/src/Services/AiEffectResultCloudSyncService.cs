/*
 * Specialises the generic cloud-sync base class for AI-effect generation results by supplying the
 * endpoints, result codes and poll interval it needs. A generate call posts the local entity's
 * Request to "aieffect/generateresult" and maps the reply into the base class's
 * GenerateCreateResponse. Polling posts the entity's CloudId to "aieffect/getresult" and maps the
 * reply into a GetResultPollingResponse. The repository and the result service both come from the
 * injected AiEffectResultService, so sync and result handling work on the same repository
 * instance.
 */
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models;
using GalriVio.AiEffectLibrary.Core.Models.Api;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Repositories;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.AiEffectLibrary.Services;

public class AiEffectResultCloudSyncService
    : MediaTransformerResultBaseCloudSyncService<
        AiEffectGenerateResultLocalEntity,
        AiEffectGenerateResultDto,
        AiEffectGenerateRunRequest,
        AiEffectResultCode,
        AiEffectGenerateInputParameters,
        AiEffectDtoModel>
{
    private readonly AiEffectResultService _resultService;

    public AiEffectResultCloudSyncService(
        AiEffectResultService resultService,
        ILogger<AiEffectResultCloudSyncService> logger,
        IApiClientService apiClientService,
        IAuthReadOnly authService)
        : base(logger, apiClientService, authService)
    {
        _resultService = resultService;
        // Runs only after _resultService is assigned, because the ResultRepository and
        // ResultService overrides read that field and would return null before this point.
        base.InitializeResultSync();
    }
    
    protected override MediaTransformerResultRepository<AiEffectGenerateResultLocalEntity, AiEffectGenerateResultDto, AiEffectGenerateRunRequest, AiEffectResultCode, AiEffectGenerateInputParameters, AiEffectDtoModel> ResultRepository => _resultService.ResultRepository;
    
    protected override AiEffectResultCode NotFoundResultCode => AiEffectResultCode.ResultEntityNotFound;
    
    protected override AiEffectResultCode TimeoutResultCode => AiEffectResultCode.TimeoutError;
    
    protected override BaseMediaTransformerResultService<AiEffectGenerateResultLocalEntity, AiEffectGenerateResultDto, AiEffectGenerateRunRequest, AiEffectResultCode, AiEffectGenerateInputParameters, AiEffectDtoModel> ResultService => _resultService;
    
    /// <summary>
    /// The base class receives half a second as its polling interval.
    /// </summary>
    protected override TimeSpan ResultPollInterval => TimeSpan.FromSeconds(0.5);
    
    protected override async Task<GenerateCreateResponse> SendGenerateRequestAsync(AiEffectGenerateResultLocalEntity entity)
    {
        // Diagnostic trace only; the null-conditional chain means a missing Request or Data logs
        // empty values instead of throwing.
        System.Diagnostics.Trace.WriteLine($"[AIEFFGEN] SEND generate: resultLocalId={entity.LocalId} effectCloudId={entity.Request?.MediaTransformerEntityCloudId ?? "<null>"} " +
            $"isTest={entity.Request?.IsTestRequest} | Data.Provider={entity.Request?.Data?.Provider} Data.Quality={entity.Request?.Data?.Quality} " +
            $"→ Model.Type={entity.Request?.Data?.Model?.Type} Model.Name='{entity.Request?.Data?.Model?.Name}' reqCredits={entity.Request?.RequiredCredits} " +
            $"refOrig={entity.Request?.Data?.ReferenceOriginalEnabled} imgPrompt={entity.Request?.Data?.ImagePromptEnabled} style={entity.Request?.Data?.Style} name='{entity.Request?.Data?.Name}'");
        // Arka plan alanları isteğe girmiş mi (kısa teşhis)
        System.Diagnostics.Trace.WriteLine(
            $"[AIEFFBG] SEND generate: resultLocalId={entity.LocalId} isTest={entity.Request?.IsTestRequest} " +
            $"bgType={entity.Request?.Data?.BackgroundType} bgImageCloudId={(string.IsNullOrEmpty(entity.Request?.Data?.CustomBackgroundImageCloudId) ? "<boş>" : entity.Request.Data.CustomBackgroundImageCloudId)} " +
            $"bgPrompt='{entity.Request?.Data?.CustomBackgroundPrompt ?? ""}' promptLen={entity.Request?.Data?.Prompt?.Length ?? 0}");
        // The entity's Request object is posted unchanged as the body.
        var response = await ApiClientService.SendPostRequest<AiEffectGenerateRunRequest, AiEffectGenerateRunResponse>("aieffect/generateresult", entity.Request);
        System.Diagnostics.Trace.WriteLine($"[AIEFFGEN] SEND response: resultLocalId={entity.LocalId} success={response.Success} status={response.StatusCode} code={response.ResultCode} msg='{response.Message}'");
        // The API reply is copied field for field into the base class's response type, including
        // the GenerateResult payload.
        return new GenerateCreateResponse(response.Success, response.StatusCode, response.ResultCode, response.Message, response.GenerateResult);
    }

    protected override async Task<GetResultPollingResponse> SendGetResultRequestAsync(AiEffectGenerateResultLocalEntity entity)
    {
        // The poll request identifies the job solely by the entity's CloudId.
        var response = await ApiClientService.SendPostRequest<AiEffectGenerateGetResultRequest, AiEffectGenerateGetResultResponse>(
            "aieffect/getresult",
            new AiEffectGenerateGetResultRequest { ResultEntityCloudId = entity.CloudId });
        // A reply without an AiEffectResult maps to Completed=false and Success=false, so the poll
        // reads as not finished rather than failed; the outer ResultCode is passed through either
        // way.
        return new GetResultPollingResponse(response.Success, response.AiEffectResult?.Completed ?? false, response.AiEffectResult?.Success ?? false, response.AiEffectResult?.Message, response.AiEffectResult, response.ResultCode);
    }

    protected override AiEffectResultCode GenerationFailedResultCode => AiEffectResultCode.GenerationFailedMarkedBySign;
    
    /// <summary>
    /// Both cancellation codes count as non-failures alongside Success.
    /// </summary>
    protected override bool IsNonFailureCode(AiEffectResultCode code) => code == AiEffectResultCode.Success || code == AiEffectResultCode.NotificationAutoCancel || code == AiEffectResultCode.GenerationCancelledBySign;
    
    /// <summary>
    /// These three codes are treated as terminal failures.
    /// </summary>
    protected override bool IsTerminalFailureCode(AiEffectResultCode code) => code == AiEffectResultCode.GenerationFailedMarkedBySign || code == AiEffectResultCode.JobInTerminalFailedState || code == AiEffectResultCode.JobIDNotFoundInDatabase;
    
    /// <summary>
    /// Uses the request's own estimate first, then the model's estimate, then 10 seconds. For
    /// example, a null request estimate and a model estimate of 25 gives 25, and a null Request
    /// gives 10.
    /// </summary>
    protected override double GetEstimatedGenerationTimeSeconds(AiEffectGenerateResultLocalEntity entity) => entity.Request?.EstimatedGenerationTimeSeconds ?? entity.Request?.Data?.Model?.EstimatedGenerationTimeSeconds ?? 10;
}
