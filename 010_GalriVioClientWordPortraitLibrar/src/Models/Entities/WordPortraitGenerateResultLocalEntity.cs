/*
 * Local record of one Word Portrait run, tied to a capture by its local id. GetDtoModel builds a
 * WordPortraitGenerateResultDto from local state, and SetParameters copies the server-side fields
 * of such a DTO back onto the entity. Success is derived from ResultCode, and the preview image is
 * the request's input image.
 */
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.WordPortraitLibrary.Core.Enums;
using GalriVio.WordPortraitLibrary.Core.Models;
using GalriVio.WordPortraitLibrary.Core.Models.Api;
using GalriVio.WordPortraitLibrary.Core.Models.Dto;
using System.Text.Json.Serialization;

namespace GalriVio.Client.WordPortraitLibrary.Models.Entities
{
    public class WordPortraitGenerateResultLocalEntity : MediaTransformerResultEntityBase<WordPortraitGenerateResultDto, WordPortraitGenerateRunRequest, WordPortraitResultCode, WordPortraitParameters, WordPortraitModel>
    {
        public override string Name => "Word Portrait";

        /// <summary>
        /// Computed from ResultCode, so it is left out of the entity's JSON.
        /// </summary>
        [JsonIgnore]
        public override bool IsSuccess => ResultCode == WordPortraitResultCode.Success;

        /// <summary>
        /// Null until Request is set; assigned values are discarded, so the preview always follows
        /// the request's input image.
        /// </summary>
        [JsonIgnore]
        public override string? PreviewImageCloudId { get => Request?.InputImageCloudId; set { } }

        public WordPortraitGenerateResultLocalEntity()
        {
        }

        /// <summary>
        /// A new run starts as Initialized for the given capture, with an empty message, both
        /// timestamps in UTC and not deleted.
        /// </summary>
        public WordPortraitGenerateResultLocalEntity(int captureLocalId)
        {
            ProcessStatus = ProcessLocalResultStatus.Initialized;
            CaptureResultLocalId = captureLocalId;
            Message = string.Empty;
            GeneratedTime = DateTime.UtcNow;
            UpdatedTime = DateTime.UtcNow;
            Deleted = false;
        }

        public override WordPortraitGenerateResultDto GetDtoModel()
        {
            // Completed is true only for ProcessStatus Completed, so a run whose ResultCode is
            // already Success but whose status is still Initialized maps to Completed false.
            return new WordPortraitGenerateResultDto
            {
                Request = Request,
                Completed = ProcessStatus == ProcessLocalResultStatus.Completed,
                Success = ResultCode == WordPortraitResultCode.Success,
                ResultMediaCloudId = ResultMediaCloudId,
                ResultMediaType = ResultMediaType,
                Message = Message,
                CloudId = CloudId,
                ResultCode = ResultCode
            };
        }

        /// <summary>
        /// Only the cloud id, request, result media and message are copied; ResultCode and
        /// ProcessStatus are left as they are. A null message becomes empty, which keeps the
        /// non-null message the capture constructor sets.
        /// </summary>
        public override void SetParameters(WordPortraitGenerateResultDto result)
        {
            CloudId = result.CloudId;
            Request = result.Request;
            ResultMediaCloudId = result.ResultMediaCloudId;
            ResultMediaType = result.ResultMediaType;
            Message = result.Message ?? string.Empty;
        }
    }
}
