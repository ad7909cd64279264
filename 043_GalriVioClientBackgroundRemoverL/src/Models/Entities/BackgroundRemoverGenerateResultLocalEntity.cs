/*
 * Holds one background-removal run as a local record and converts it to and from the transfer
 * object. Its display name and preview id are derived from the stored request rather than stored
 * separately.
 */
using GalriVio.BackgroundRemoverLibrary.Core.Enums;
using GalriVio.BackgroundRemoverLibrary.Core.Models.Api;
using GalriVio.BackgroundRemoverLibrary.Core.Models.Dto;
using GalriVio.BackgroundRemoverLibrary.Core.Models;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Enums;
using System.Text.Json.Serialization;

namespace GalriVio.Client.BackgroundRemoverLibrary.Models.Entities;

public class BackgroundRemoverGenerateResultLocalEntity : MediaTransformerResultEntityBase<
    BackgroundRemoverGenerateResultDto,
    BackgroundRemoverGenerateRunRequest,
    BackgroundRemoverResultCode,
    ChromeKeyParameters,
    BackgroundRemoverModel>
{
    /// <summary>
    /// A null request or a non-chroma model type gives "Background Remover".
    /// </summary>
    public override string Name
        => Request?.Data?.Type == BackgroundRemoverModelType.ChromeKeyRemover ? "Green Screen" : "Background Remover";

    /// <summary>
    /// Leaves every property at its default value.
    /// </summary>
    public BackgroundRemoverGenerateResultLocalEntity() { }

    [JsonIgnore]
    public override bool IsSuccess => ResultCode == BackgroundRemoverResultCode.Success;

    /// <summary>
    /// Derived from the request's input image, so assigned values are discarded and a null request
    /// yields null.
    /// </summary>
    [JsonIgnore]
    public override string? PreviewImageCloudId
    {
        get => Request?.InputImageCloudId;
        set { }
    }

    /// <summary>
    /// Starts a new run in the Initialized state with an empty message and both timestamps set to
    /// the same UTC time.
    /// </summary>
    public BackgroundRemoverGenerateResultLocalEntity(int captureLocalId)
    {
        ProcessStatus = ProcessLocalResultStatus.Initialized;
        CaptureResultLocalId = captureLocalId;
        Message = string.Empty;
        GeneratedTime = DateTime.UtcNow;
        UpdatedTime = DateTime.UtcNow;
        Deleted = false;
    }

    /// <summary>
    /// Completed is true only in the Completed status, and Success only for the Success result
    /// code.
    /// </summary>
    public override BackgroundRemoverGenerateResultDto GetDtoModel() => new()
    {
        Request = Request,
        Completed = ProcessStatus == ProcessLocalResultStatus.Completed,
        Success = ResultCode == BackgroundRemoverResultCode.Success,
        ResultMediaCloudId = ResultMediaCloudId,
        ResultMediaType = ResultMediaType,
        Message = Message,
        CloudId = CloudId
    };

    /// <summary>
    /// A null media type keeps the current value and a null message becomes empty; ResultCode and
    /// ProcessStatus are not touched.
    /// </summary>
    public override void SetParameters(BackgroundRemoverGenerateResultDto aiEffectResult)
    {
        CloudId = aiEffectResult.CloudId;
        Request = aiEffectResult.Request;
        ResultMediaCloudId = aiEffectResult.ResultMediaCloudId;
        ResultMediaType = aiEffectResult.ResultMediaType ?? ResultMediaType;
        Message = aiEffectResult.Message ?? string.Empty;
    }
}
