/*
 * Runs background-removal jobs for the shared cloud-sync base class, either on the device or
 * through the cloud API. Chroma key remover jobs are first keyed locally from the stored input
 * image. The keyed image is imported as new media and the job entity is marked completed, or the
 * job falls back to a cloud generate request if any step fails. Later polling finishes a locally
 * keyed job once its result image has a cloud copy. All other model types, and chroma key jobs
 * without a local result, are polled from the cloud by the job's CloudId.
 */
using GalriVio.BackgroundRemoverLibrary.Core.Enums;
using GalriVio.BackgroundRemoverLibrary.Core.Models.Api;
using GalriVio.BackgroundRemoverLibrary.Core.Models;
using GalriVio.BackgroundRemoverLibrary.Core.Models.Dto;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.BackgroundRemoverLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Repositories;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.Extensions.Logging;
using System.Net;

namespace GalriVio.Client.BackgroundRemoverLibrary.Services
{
    public class BackgroundRemoverResultCloudSyncService : MediaTransformerResultBaseCloudSyncService<
        BackgroundRemoverGenerateResultLocalEntity,
        BackgroundRemoverGenerateResultDto,
        BackgroundRemoverGenerateRunRequest,
        BackgroundRemoverResultCode,
        ChromeKeyParameters,
        BackgroundRemoverModel>
    {
        /// <summary>
        /// Supplies both the ResultService and ResultRepository overrides, so every repository
        /// update in this class goes through the repository it exposes.
        /// </summary>
        private readonly BackgroundRemoverResultService _resultService;
        /// <summary>
        /// Resolves media processor services by media type, and is used both to read the input
        /// image and to import the keyed result.
        /// </summary>
        private readonly IFileTypeMapper _fileTypeMapper;

        protected override MediaTransformerResultRepository<
            BackgroundRemoverGenerateResultLocalEntity,
            BackgroundRemoverGenerateResultDto,
            BackgroundRemoverGenerateRunRequest,
            BackgroundRemoverResultCode,
            ChromeKeyParameters,
            BackgroundRemoverModel>
            ResultRepository => _resultService.ResultRepository;

        /// <summary>
        /// One of the fixed result codes this type hands to the base class, alongside the timeout
        /// code and the generation-failed code below.
        /// </summary>
        protected override BackgroundRemoverResultCode NotFoundResultCode => BackgroundRemoverResultCode.ResultNotFound;

        public BackgroundRemoverResultCloudSyncService(
            BackgroundRemoverResultService resultService,
            ILogger<BackgroundRemoverResultCloudSyncService> logger,
            IApiClientService apiClientService,
            IAuthReadOnly authService,
            IFileTypeMapper fileTypeMapper)
            : base(logger, apiClientService, authService)
        {
            _fileTypeMapper = fileTypeMapper;
            _resultService = resultService;
            // _resultService is assigned before this call, so the ResultService and
            // ResultRepository overrides, which read it, are not null by the time it runs.
            InitializeResultSync();
        }

        protected override BackgroundRemoverResultCode TimeoutResultCode => BackgroundRemoverResultCode.Timeout;
        protected override BaseMediaTransformerResultService<
            BackgroundRemoverGenerateResultLocalEntity,
            BackgroundRemoverGenerateResultDto,
            BackgroundRemoverGenerateRunRequest,
            BackgroundRemoverResultCode,
            ChromeKeyParameters,
            BackgroundRemoverModel>
            ResultService => _resultService;
        /// <summary>
        /// TaskFailed is also one of the two codes IsTerminalFailureCode treats as terminal.
        /// </summary>
        protected override BackgroundRemoverResultCode GenerationFailedResultCode => BackgroundRemoverResultCode.TaskFailed;

        /// <summary>
        /// Treat both Queued and Timeout as non-failures
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        protected override bool IsNonFailureCode(BackgroundRemoverResultCode code) => 
            code == BackgroundRemoverResultCode.Success 
            || code == BackgroundRemoverResultCode.None
            || code == BackgroundRemoverResultCode.Queued
            || code == BackgroundRemoverResultCode.GetResultTimeout;

        /// <summary>
        /// Only TaskFailed and NotAuthorized are terminal. Other failure codes, such as
        /// ResultNotFound, are not treated as terminal here.
        /// </summary>
        protected override bool IsTerminalFailureCode(BackgroundRemoverResultCode code) 
            => code == BackgroundRemoverResultCode.TaskFailed || code == BackgroundRemoverResultCode.NotAuthorized;

        /// <summary>
        /// Every job gets the same estimate, whatever its entity holds, including locally keyed
        /// chroma jobs.
        /// </summary>
        protected override double GetEstimatedGenerationTimeSeconds(BackgroundRemoverGenerateResultLocalEntity entity)
        {
            return 5.0; // Default estimate: 5 seconds
        }

        /// <summary>
        /// Send generate request to cloud service
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        protected override async Task<GenerateCreateResponse> SendGenerateRequestAsync(BackgroundRemoverGenerateResultLocalEntity entity)
        {
            // Only this model type is tried on the device first; the branch either returns a
            // locally completed result or falls through to SendGenerateToServer.
            if (entity.Request.Data.Type == BackgroundRemoverModelType.ChromeKeyRemover)
            {
                var resultEntity = _fileTypeMapper.GetMediaProcessorService(MediaType.Image).GetByLocalId(entity.InputMediaLocalId);
                // A missing input image ends the offline attempt with ResultNotFound and does not fall
                // back to the cloud.
                if (!resultEntity.Success) 
                    return new GenerateCreateResponse(false, default(HttpStatusCode), BackgroundRemoverResultCode.ResultNotFound, "Input media not found", null);
                // The key colour and threasHold are passed unchanged to whichever ApplyChromaKey
                // overload runs below.
                string key = entity.Request.InputParameters.KeyColorHex;
                int threasHold = entity.Request.InputParameters.ThreasHold;
                var imageResult = new MediaData();
                // On Windows a processor call works from the input's local file path, while other
                // platforms key the image's in-memory bytes.
                if(OperatingSystem.IsWindows())
                { 
                imageResult = _fileTypeMapper.GetMediaProcessorService(MediaType.Video).ApplyChromaKey(resultEntity.ResponseObject.LocalPath, key, threasHold);
                }
                else
                {
                    // imageResult becomes a success only if the input is an ImageLocalEntity, the
                    // image service is ImageProcessorLocalService, the input bytes are non-empty
                    // and the keyed bytes are non-empty; any other case leaves it false.
                    imageResult.Success = false;
                    if(resultEntity.ResponseObject is ImageLocalEntity entityIimage)
                    {
                        if((_fileTypeMapper.GetMediaProcessorService(MediaType.Image)) is ImageProcessorLibrary.Services.ImageProcessorLocalService imageProcessor)
                        {
                            var imageBytesOrg = entityIimage.GetImageBytes();
                            if(imageBytesOrg != null && imageBytesOrg.Length > 0)
                            {
                                var imageBytes = imageProcessor.ApplyChromaKey(imageBytesOrg, key, threasHold);
                                if (imageBytes != null && imageBytes.Length > 0)
                                { 
                                    imageResult = new MediaData()
                                    {
                                        Success = true,
                                        Data = imageBytes,
                                        Type = MediaType.Image
                                    };
                                }
                            }
                        }
                    }
                }
                // Any local keying failure is not reported as an error; the job is sent to the
                // cloud instead, as if it had never been tried locally.
                if (imageResult.Success == false)
                {
                   return  await SendGenerateToServer(entity);
                }
                else
                {
                    // The keyed bytes are stored as a new media item; if that import fails, the
                    // job again falls back to the cloud request.
                    var imageResultCreated = _fileTypeMapper.GetMediaProcessorService(MediaType.Image).ImportMediaFromData(imageResult.Data);
                    if (imageResultCreated.Success == false)
                    {
                        return await SendGenerateToServer(entity);
                    }
                    else
                    {
                        var resultMedia = imageResultCreated.Media;
                        if (resultMedia is ImageLocalEntity resultImage && _fileTypeMapper.GetMediaProcessorService(MediaType.Image) is ImageProcessorLibrary.Services.ImageProcessorLocalService imageProcessorService)
                        {
                            // The result image is flagged HighPriority and saved through the
                            // processor's repository, but only when both casts succeed; otherwise
                            // the entity is still completed without the flag.
                            resultImage.HighPriority = true;
                            imageProcessorService.Repository.Update(resultImage);
                        }
                        entity.ProcessStatus = SettingsLibrary.Enums.ProcessLocalResultStatus.Completed;
                        entity.ResultMediaLocalId = resultMedia.LocalId;
                        // The cloud id is copied as it stands at import time;
                        // SendGetResultRequestAsync overwrites it once the keyed image has been
                        // uploaded.
                        entity.ResultMediaCloudId = resultMedia.CloudId;
                        entity.ResultMediaType = MediaType.Image;
                        entity.ResultCode = BackgroundRemoverResultCode.Success;
                        // Update saves the new result fields before MarkAsCompleted, so the
                        // completed record carries the result media ids and the Success code.
                        ResultRepository.Update(entity);
                        ResultRepository.MarkAsCompleted(entity);
                        // The positional order matches SendGenerateToServer: success, HTTP status,
                        // result code, message and DTO, so a local result looks like a successful
                        // cloud response with status OK.
                        return new GenerateCreateResponse(imageResultCreated.Success, System.Net.HttpStatusCode.OK, BackgroundRemoverResultCode.Success, "Success", entity.GetDtoModel());
                    }
                }
            }
            // Every model type other than the chroma key remover is always sent to the cloud service.
            return await SendGenerateToServer(entity);
        }
        /// <summary>
        /// Send generate request to cloud
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private async Task<GenerateCreateResponse> SendGenerateToServer(BackgroundRemoverGenerateResultLocalEntity entity)
        {
            // The stored request is posted unchanged, so the chroma key parameters travel to the
            // server as well when the local attempt fails.
            var response = await ApiClientService.SendPostRequest<BackgroundRemoverGenerateRunRequest, BackgroundRemoverGenerateRunResponse>("backgroundremover/generateresult", entity.Request);
            // The API response is mapped field for field; a failed call still yields a
            // GenerateCreateResponse carrying the server's status and result code.
            return new GenerateCreateResponse(response.Success, response.StatusCode, response.ResultCode, response.Message, response.GenerateResult);
        }
        /// <summary>
        /// Send get result request for downloading result or get progress info
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        protected override async Task<GetResultPollingResponse> SendGetResultRequestAsync(BackgroundRemoverGenerateResultLocalEntity entity)
        {
            // Chroma key jobs that were finished on the device are completed here without a network
            // call. This needs both IsSuccess and a stored result media id above zero; anything
            // else is polled from the cloud by CloudId.
            if (entity.Request.Data.Type == BackgroundRemoverModelType.ChromeKeyRemover && entity.IsSuccess && entity.ResultMediaLocalId > 0)
            {
                // The keyed image is the result by its cloud id, which the import and the delivery
                // check read: the poll waits until it is uploaded.
                var keyed = _fileTypeMapper.GetMediaProcessorService(MediaType.Image).GetByLocalId(entity.ResultMediaLocalId).ResponseObject;
                if (keyed?.IsCloudObjectExist != true)
                    return new GetResultPollingResponse(true, false, false, "", null, BackgroundRemoverResultCode.Queued);
                // Overwrites any id copied at import time with the uploaded image's cloud id.
                entity.ResultMediaCloudId = keyed.CloudId;
                entity.ProcessStatus = SettingsLibrary.Enums.ProcessLocalResultStatus.Completed;
                entity.ResultMediaType = MediaType.Image;
                entity.ResultCode = BackgroundRemoverResultCode.Success;
                // As in the local generate path, the entity is saved with its final fields and
                // then marked completed.
                ResultRepository.Update(entity);
                ResultRepository.MarkAsCompleted(entity);
                return new GetResultPollingResponse(true, true, true, "", entity.GetDtoModel(), BackgroundRemoverResultCode.Success);
            }
            // The cloud job is identified only by the entity's CloudId; no other request data is
            // sent when polling.
            BackgroundRemoverGenerateGetResultRequest Request = new BackgroundRemoverGenerateGetResultRequest()
            {
                ResultEntityCloudId = entity.CloudId
            };
            var response = await ApiClientService.SendPostRequest<BackgroundRemoverGenerateGetResultRequest, BackgroundRemoverGenerateGetResultResponse>("backgroundremover/getresult", Request);
            // If the response has no BackgroundRemoverResult, the poll reports not completed, not
            // successful, a null message and the server's result code, while the request's own
            // success flag is kept.
            return new GetResultPollingResponse(response.Success, response.BackgroundRemoverResult?.Completed ?? false, response.BackgroundRemoverResult?.Success ?? false, response.BackgroundRemoverResult?.Message, response.BackgroundRemoverResult, response.ResultCode);
        }
    }
}
