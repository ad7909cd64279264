/*
 * Connects word-portrait generation results to the server by giving the generic cloud sync base
 * class its repository, result service, result codes and two HTTP calls. SendGenerateRequestAsync
 * posts the stored run request to "wordportrait/generateresult" and wraps the reply.
 * SendGetResultRequestAsync posts the entity's cloud id to "wordportrait/getresult" and maps the
 * nested result into a polling response. The repository and the result service both come from the
 * one injected WordPortraitResultService, so this class and that service share a single result
 * store.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Repositories;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.WordPortraitLibrary.Models.Entities;
using GalriVio.WordPortraitLibrary.Core.Models.Api;
using GalriVio.WordPortraitLibrary.Core.Models.Dto;
using System.Diagnostics;
using GalriVio.WordPortraitLibrary.Core.Enums;
using GalriVio.WordPortraitLibrary.Core.Models;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.WordPortraitLibrary.Services
{
	/// <summary>
	/// Kelimeden portreye bulut generate + getresult istemcisi.
	/// </summary>
	public class WordPortraitResultCloudSyncService : MediaTransformerResultBaseCloudSyncService<
		WordPortraitGenerateResultLocalEntity,
		WordPortraitGenerateResultDto,
		WordPortraitGenerateRunRequest,
		WordPortraitResultCode,
		WordPortraitParameters,
		WordPortraitModel>
	{
		/// <summary>
		/// Backs both the ResultRepository and ResultService overrides, so those properties can
		/// only be used after the constructor has assigned it.
		/// </summary>
		private readonly WordPortraitResultService _resultService;

		protected override MediaTransformerResultRepository<WordPortraitGenerateResultLocalEntity, WordPortraitGenerateResultDto, WordPortraitGenerateRunRequest, WordPortraitResultCode, WordPortraitParameters, WordPortraitModel> ResultRepository => _resultService.ResultRepository;

		protected override BaseMediaTransformerResultService<WordPortraitGenerateResultLocalEntity, WordPortraitGenerateResultDto, WordPortraitGenerateRunRequest, WordPortraitResultCode, WordPortraitParameters, WordPortraitModel> ResultService => _resultService;

		protected override WordPortraitResultCode NotFoundResultCode => WordPortraitResultCode.GenerateResultNoWordPortraitResultFound;

		protected override WordPortraitResultCode TimeoutResultCode => WordPortraitResultCode.GenerateResultTimedOut;

		protected override WordPortraitResultCode GenerationFailedResultCode => WordPortraitResultCode.GenerateResultGenerationFailed;

		/// <summary>
		/// Success and the three Test codes are non-failures. Codes in neither this set nor
		/// IsTerminalFailureCode, such as TimeoutResultCode and NotFoundResultCode, match neither
		/// predicate.
		/// </summary>
		protected override bool IsNonFailureCode(WordPortraitResultCode code) =>
			code == WordPortraitResultCode.Success
			|| code == WordPortraitResultCode.TestSuccess
			|| code == WordPortraitResultCode.TestWaitingApproval
			|| code == WordPortraitResultCode.TestBannedWarning;

		/// <summary>
		/// GenerationFailedResultCode is in this set, together with TestFailed, Blocked and
		/// PermanentlyFailed.
		/// </summary>
		protected override bool IsTerminalFailureCode(WordPortraitResultCode code) =>
			code == WordPortraitResultCode.GenerateResultGenerationFailed
			|| code == WordPortraitResultCode.TestFailed
			|| code == WordPortraitResultCode.GenerateResultBlocked
			|| code == WordPortraitResultCode.GenerateResultPermanentlyFailed;

		/// <summary>
		/// A fixed 15 seconds for every entity; word count, font and other parameters do not change
		/// it.
		/// </summary>
		protected override double GetEstimatedGenerationTimeSeconds(WordPortraitGenerateResultLocalEntity entity) => 15;

		public WordPortraitResultCloudSyncService(WordPortraitResultService resultService, ILogger<WordPortraitResultCloudSyncService> logger, IApiClientService apiClientService, IAuthReadOnly authService) : base( logger, apiClientService, authService )
		{
			_resultService = resultService;
			// Called only after _resultService is set, so the overrides that dereference it work
			// from this point on.
			InitializeResultSync();
		}

		protected override async Task<MediaTransformerResultBaseCloudSyncService<WordPortraitGenerateResultLocalEntity, WordPortraitGenerateResultDto, WordPortraitGenerateRunRequest, WordPortraitResultCode, WordPortraitParameters, WordPortraitModel>.GenerateCreateResponse> SendGenerateRequestAsync(WordPortraitGenerateResultLocalEntity entity)
		{
			// Uses null-conditional access throughout so a missing Request or parameters still
			// logs a line. Null strings print "<null>", a missing word list prints -1, and an
			// empty or null SessionCloudId prints a marker text instead of the id.
			Trace.WriteLine(
				$"[WORDPORTRAIT] generateresult ISTEK: localId={entity.LocalId} " +
				$"inputImageCloudId={entity.Request?.InputImageCloudId ?? "<null>"} " +
				$"sessionCloudId={(string.IsNullOrEmpty(entity.Request?.SessionCloudId) ? "<BOS -> sunucu TEST sayar, UCRETSIZ>" : entity.Request.SessionCloudId)} (KREDI OLCUTU) " +
				$"mediaTransformerEntityCloudId={entity.Request?.MediaTransformerEntityCloudId ?? "<null>"} (artik etkisiz) " +
				$"words={entity.Request?.InputParameters?.Words?.Count ?? -1} " +
				$"font={entity.Request?.InputParameters?.FontName ?? "<null>"}");

			// Sends the entity's stored Request unchanged as the body. The response's
			// GenerateResult carries the new CloudId, which is logged below.
			var result = await ApiClientService.SendPostRequest<WordPortraitGenerateRunRequest, WordPortraitGenerateRunResponse>("wordportrait/generateresult", entity.Request);
			Trace.WriteLine(
				$"[WORDPORTRAIT] generateresult YANIT: success={result.Success} http={(int)result.StatusCode} " +
				$"resultCode={result.ResultCode} mesaj='{result.Message}' " +
				$"cloudId={result.GenerateResult?.CloudId ?? "<null>"}");
			// Passes the success flag, HTTP status, result code, message and created result
			// through unchanged. No classification of the outcome is done here.
			return new GenerateCreateResponse(result.Success, result.StatusCode, result.ResultCode, result.Message, result.GenerateResult);
		}

		protected override async Task<MediaTransformerResultBaseCloudSyncService<WordPortraitGenerateResultLocalEntity, WordPortraitGenerateResultDto, WordPortraitGenerateRunRequest, WordPortraitResultCode, WordPortraitParameters, WordPortraitModel>.GetResultPollingResponse> SendGetResultRequestAsync(WordPortraitGenerateResultLocalEntity entity)
		{
			// The job is identified only by the entity's CloudId, so this call needs the cloud id
			// that the generate step produced.
			var result = await ApiClientService.SendPostRequest<WordPortraitGenerateGetResultRequest, WordPortraitGenerateGetResultResponse>("wordportrait/getresult",
				new WordPortraitGenerateGetResultRequest
				{
					ResultEntityCloudId = entity.CloudId,
				});
			// When WordPortraitResult is null, completed and success both become false and the
			// message is null. The outer Success flag and ResultCode are still passed on
			// separately.
			return new GetResultPollingResponse(
				result.Success,
				result.WordPortraitResult?.Completed ?? false,
				result.WordPortraitResult?.Success ?? false,
				result.WordPortraitResult?.Message,
				result.WordPortraitResult,
				result.ResultCode);
		}
	}
}
