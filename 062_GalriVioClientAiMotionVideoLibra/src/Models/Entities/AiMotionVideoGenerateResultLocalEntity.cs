/*
 * Local record of one AI motion video generation run, tied to a capture result and stored as a
 * video result. GetDtoModel and SetParameters map between the base class fields and the generation
 * result DTO. The DTO's ResultVideoCloudId maps to the base ResultMediaCloudId in both directions.
 * The preview image is read from the cover media of the stored request.
 */
using System.Text.Json.Serialization;
using GalriVio.AiMotionVideoLibrary.Core.Enums;
using GalriVio.AiMotionVideoLibrary.Core.Models;
using GalriVio.AiMotionVideoLibrary.Core.Models.Api;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.AiMotionVideoLibrary.Models.Entities;

public class AiMotionVideoGenerateResultLocalEntity
    : MediaTransformerResultEntityBase<AiMotionVideoGenerateResultDto, AiMotionVideoGenerateRunRequest,
        AiMotionVideoResultCode, AiMotionVideoGenerateInputParameters, AiMotionVideoDtoModel>
{
    public override string Name => "Ai Motion";

    /// <summary>
    /// Marked obsolete and not read or written by the mappings below, which use ResultMediaCloudId
    /// for the video id instead.
    /// </summary>
    [Obsolete]
    public string ResultVideoCloudId { get; set; }

    [JsonIgnore] public override bool IsSuccess => ResultCode == AiMotionVideoResultCode.Success;

    /// <summary>
    /// Derived from Request.Data.CoverMediaCloudId, and null when there is no request or no data.
    /// The empty setter drops any value assigned, so a preview can only be changed through the
    /// request.
    /// </summary>
    [JsonIgnore]
    public override string PreviewImageCloudId
    {
        get => Request?.Data == null ? null : Request.Data.CoverMediaCloudId;
        set { }
    }

    public AiMotionVideoGenerateResultLocalEntity()
    {
        ResultMediaType = MediaType.Video;
    }

    /// <summary>
    /// A run starts as Initialized, with empty strings instead of null for the media id and
    /// message, and with both timestamps at the current UTC time.
    /// </summary>
    public AiMotionVideoGenerateResultLocalEntity(int captureLocalId)
    {
        ProcessStatus = ProcessLocalResultStatus.Initialized;
        CaptureResultLocalId = captureLocalId;
        ResultMediaCloudId = string.Empty;
        Message = string.Empty;
        GeneratedTime = DateTime.UtcNow;
        UpdatedTime = DateTime.UtcNow;
        Deleted = false;
        ResultMediaType = MediaType.Video;
    }

    /// <summary>
    /// Completed is true only when ProcessStatus is Completed, and Success only when ResultCode is
    /// Success. For example, a completed run with a failure code is sent as Completed true and
    /// Success false.
    /// </summary>
    public override AiMotionVideoGenerateResultDto GetDtoModel()
    {
        return new AiMotionVideoGenerateResultDto()
        {
            Request = Request,
            Completed = ProcessStatus == ProcessLocalResultStatus.Completed,
            Success = ResultCode == AiMotionVideoResultCode.Success,
            ResultVideoCloudId = ResultMediaCloudId,
            Message = Message,
            CloudId = CloudId,
            CreditsConsumed = CreditsConsumed,
        };
    }

    /// <summary>
    /// Neither ResultCode nor ProcessStatus is set here, so the caller must update them separately.
    /// A null message from the server is stored as "".
    /// </summary>
    public override void SetParameters(AiMotionVideoGenerateResultDto aiEffectResult)
    {
        CloudId = aiEffectResult.CloudId;
        Request = aiEffectResult.Request;
        ResultMediaType = MediaType.Video;
        ResultMediaCloudId = aiEffectResult.ResultVideoCloudId;
        Message = aiEffectResult.Message ?? string.Empty;
        CreditsConsumed = aiEffectResult.CreditsConsumed;
    }
}
