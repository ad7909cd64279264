/*
 * Stores one AI effect generation result in the local database, linked to its capture result by
 * local id, and converts it to and from AiEffectGenerateResultDto. The DTO holds a list of result
 * image ids while the entity keeps a single ResultMediaCloudId: GetDtoModel wraps that id in a
 * one-item list and SetParameters keeps only the first item.
 */
using GalriVio.AiEffectLibrary.Core.Enums;
using GalriVio.AiEffectLibrary.Core.Models;
using GalriVio.AiEffectLibrary.Core.Models.Api;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;

namespace GalriVio.Client.AiEffectLibrary.Models.Entities;

/// <summary>
/// Client-side local DB entity for an Ai Effect result.
/// Derives from MediaTransformerResultEntityBase so parent navigation
/// (CloudId/Request hydration from CaptureResult, ResultMediaCloudId,
/// CreditsConsumed, Message) is provided by the shared base.
/// </summary>
public class AiEffectGenerateResultLocalEntity :
    MediaTransformerResultEntityBase<AiEffectGenerateResultDto,
        AiEffectGenerateRunRequest,
        AiEffectResultCode,
        AiEffectGenerateInputParameters,
        AiEffectDtoModel>
{
    #region Inheritance members

    public override string Name => "Ai Effect";
    /// <summary>
    /// Success depends only on ResultCode; GetDtoModel uses the same test for the DTO's Success
    /// flag.
    /// </summary>
    public override bool IsSuccess => ResultCode == AiEffectResultCode.Success;

    /// <summary>Source input/cover thumbnail identity.</summary>
    public override string PreviewImageCloudId
    {
        // Null-conditional access yields null until Request and its Data are set; the empty setter
        // discards writes, so the value always follows Request.
        get => Request?.Data?.CoverImageCloudId;
        set { } // Request-derived; intentionally non-settable payload mirror.
    }




    #endregion Inheritance members

    #region Ai Effect specific members

    /// <summary>Transform result image CloudIds (multi-image support).</summary>
    [Obsolete]
    public List<string> ResultImagesCloudIds { get; set; } = [];

    #endregion Ai Effect specific members

    #region Constructors

    public AiEffectGenerateResultLocalEntity() { }
    /// <summary>
    /// Starts a new result in Initialized status for the capture result with this local id, with an
    /// empty message and both timestamps at the current UTC time.
    /// </summary>
    public AiEffectGenerateResultLocalEntity(int captureLocalId)
    {
        ProcessStatus = ProcessLocalResultStatus.Initialized;
        CaptureResultLocalId = captureLocalId;
        Message = string.Empty;
        GeneratedTime = DateTime.UtcNow;
        UpdatedTime = DateTime.UtcNow;
        Deleted = false;
    }

    #endregion Constructors

    public override AiEffectGenerateResultDto GetDtoModel()
    {
        // Completed is true only for the Completed status; the result list always has exactly one
        // item, which is null when ResultMediaCloudId is null.
        return new AiEffectGenerateResultDto
        {
            Request = Request,
            Completed = ProcessStatus == ProcessLocalResultStatus.Completed,
            Success = ResultCode == AiEffectResultCode.Success,
            ResultImagesCloudIds = [ResultMediaCloudId],
            Message = Message,
            CloudId = CloudId,
            CreditsConsumed = CreditsConsumed,
        };
    }


    public override void SetParameters(AiEffectGenerateResultDto aiEffectResult)
    {
        CloudId = aiEffectResult.CloudId;
        Request = aiEffectResult.Request;
        CreditsConsumed = aiEffectResult.CreditsConsumed;
        // A null list counts as empty; for ids ["a", "b"] ResultMediaCloudId becomes "a", and an
        // empty list leaves the earlier value in place. ResultCode and ProcessStatus are not taken
        // from the DTO here.
        var resultImagesCloudIds = aiEffectResult.ResultImagesCloudIds ?? [];
        if (resultImagesCloudIds.Count > 0) ResultMediaCloudId = resultImagesCloudIds[0];
        Message = aiEffectResult.Message ?? string.Empty;
    }

    public bool UseOriginal { get; set; } = false;
}
