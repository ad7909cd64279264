/*
 * Gallery DTO with name, cover image, favorite state, default flags, owner, and the version fields
 * required by IVersionControlDtoModel.
 */
using GalriVio.UserDataLibrary.Core.Interfaces;

namespace GalriVio.FaceSwapLibrary.Core.Models.Dto
{
    public class FaceSwapGalleryDtoModel : IVersionControlDtoModel
    {
        public string CloudId { get; set; }
        public string Name { get; set; }
        public string CoverImageCloudId { get; set; }
        /// <summary>
        /// Defaults to a square 1.0 ratio when no value is set.
        /// </summary>
        public double AspectRatio { get; set; } = 1.0;
        public bool Favorite { get; set; } = false;
        public DateTime? FavoritedTime { get; set; }
        public bool IsDefault { get; set; } = false;
        public string DefaultId { get; set; }
        public string UserId { get; set; }
        public long VersionNumber { get; set; }
        public DateTime UpdatedAtUtc { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsPurchasedPackage { get; set; } = false;
    }
}
