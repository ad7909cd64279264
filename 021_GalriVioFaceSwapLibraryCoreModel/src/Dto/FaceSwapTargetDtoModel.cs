/*
 * Face swap target DTO: an image plus its detected face details, owner and version fields. Two
 * computed flags distinguish a target with no face data from one with an empty face list.
 */
using GalriVio.UserDataLibrary.Core.Interfaces;

namespace GalriVio.FaceSwapLibrary.Core.Models.Dto
{
    public class FaceSwapTargetDtoModel : IVersionControlDtoModel
    {
        public const int EstimatedGenerationTimeSeconds = 15;
        public string CloudId { get; set; }
        public string ImageCloudId { get; set; }
        public double AspectRatio { get; set; } = 1.0;
        public List<FaceDetailData> FaceDetails { get; set; }
        /// <summary>
        /// True for an empty list too: a target with 0 detected faces has face data but HasFace is
        /// false.
        /// </summary>
        public bool HasFaceData => FaceDetails != null;
        public bool HasFace => FaceDetails is { Count: > 0 };
        public string UserId { get; set; }
        public long VersionNumber { get; set; }
        public DateTime UpdatedAtUtc { get; set; }
        public bool IsDeleted { get; set; }
    }
}
