/*
 * Holds a local target image for face swapping together with the faces detected in it. It maps to
 * and from FaceSwapTargetDtoModel for cloud sync.
 */
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.FaceSwapLibrary.Core.Models;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using System.Text.Json.Serialization;

namespace GalriVio.Client.FaceSwapLibrary.Models.Entities;

public class FaceSwapTargetLocalEntity : MediaTransformerEntityBase<FaceSwapTargetDtoModel>
{
    public FaceSwapTargetLocalEntity()
    {
    }

    public int ImageLocalId { get; set; } = 0;
    public string? ImageCloudId { get; set; }
    /// <summary>
    /// This has no initializer, so it is null until set. FaceSwapTargetViewModel checks for null
    /// before listing faces.
    /// </summary>
    public List<FaceDetailData> FaceDetails { get; set; }

    /// <summary>
    /// A value of 0 means unknown. FaceSwapTargetViewModel shows such targets at 1.0.
    /// </summary>
    public double AspectRatio { get; set; } = 0;


    public event EventHandler? ImageCloudIdSynced;


    /// <summary>
    /// This is kept out of JSON, so it always starts as false after loading.
    /// </summary>
    [JsonIgnore]
    public bool ImageSyncAttached { get; set; }

    /// <summary>
    /// ImageLocalId is not part of the DTO.
    /// </summary>
    public override FaceSwapTargetDtoModel GetDtoModel()
    {

        var result =  new FaceSwapTargetDtoModel
        {
            CloudId = CloudId,
            ImageCloudId = ImageCloudId,
            FaceDetails = FaceDetails,
            AspectRatio = AspectRatio


        };
        return result;
    }

    /// <summary>
    /// ImageLocalId is left as it is. FaceDetails is replaced by the DTO's list instance.
    /// </summary>
    public override void UpdateCurrentParameters(FaceSwapTargetDtoModel stagingSettings)
    {
        FaceDetails = stagingSettings.FaceDetails;
        ImageCloudId = stagingSettings.ImageCloudId;
        AspectRatio = stagingSettings.AspectRatio;
    }
}
