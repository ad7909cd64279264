/*
 * Records one face swap generation for a capture. It keeps the request, the result code, the
 * result image and the credits used. Status flags are derived from ResultCode and ProcessStatus
 * instead of being stored twice. It maps to FaceSwapGenerateResultDto in both directions.
 */
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models;
using GalriVio.FaceSwapLibrary.Core.Models.Api;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalriVio.Client.FaceSwapLibrary.Models.Entities;

public class FaceSwapGenerateResultLocalEntity : MediaTransformerResultEntityBase<
    FaceSwapGenerateResultDto,
    FaceSwapGenerateRunRequest,
    FaceSwapResultCode
    , FaceSwapGenerateInputParameters
    , FaceSwapTargetDtoModel>

{
    public override string Name => "Face Swap";

    [JsonIgnore]
    public override bool IsSuccess { get => ResultCode == FaceSwapResultCode.Success; }
    public int FaceSwapCount { get; set; } = 0;
    public int? FaceSwapGalleryLocalId { get; set; }

    [JsonIgnore]
    public override string? PreviewImageCloudId
    {
        // The preview is the request's input image. It is null when there is no Request, and
        // writes are ignored.
        get => Request?.Data.ImageCloudId;
        set { }
    }

    public FaceSwapGenerateResultLocalEntity() { }

    /// <summary>
    /// Ties the new result to the capture result with the given local id.
    /// </summary>
    public FaceSwapGenerateResultLocalEntity(int captureLocalId)
    {
        CaptureResultLocalId = captureLocalId;
    }

    /// <summary>
    /// Completed comes from ProcessStatus, while Success comes from ResultCode. A completed run
    /// with a failure code sends Completed true and Success false.
    /// </summary>
    public override FaceSwapGenerateResultDto GetDtoModel()
    {
        return new()
        {
            Request = Request,
            Completed = ProcessStatus == ProcessLocalResultStatus.Completed,
            Success = ResultCode == FaceSwapResultCode.Success,
            ResultImageCloudId = ResultMediaCloudId,
            Message = Message,
            CloudId = CloudId,
            ResultCode = ResultCode,
            CreditsConsumed = CreditsConsumed,
            FaceSwapCount = FaceSwapCount
        };
    }

    /// <summary>
    /// The result media type is always set to Image. The DTO's Completed and Success flags are not
    /// read back, so ProcessStatus is left as it was.
    /// </summary>
    public override void SetParameters(FaceSwapGenerateResultDto dtoModel)
    {
        Request = dtoModel.Request;
        ResultMediaCloudId = dtoModel.ResultImageCloudId;
        ResultMediaType = MediaType.Image;
        Message = dtoModel.Message;
        CloudId = dtoModel.CloudId;
        ResultCode = dtoModel.ResultCode;
        CreditsConsumed = dtoModel.CreditsConsumed;
        FaceSwapCount = dtoModel.FaceSwapCount;
    }
}
