/*
 * Link DTO between a gallery and a target, recording which face indexes are disabled for that
 * pairing.
 */
using GalriVio.MediaTransformersBaseLibrary.Core.Models;

namespace GalriVio.FaceSwapLibrary.Core.Models.Dto
{
    public class FaceSwapTargetGalleryJunctionDto : JunctionDtoBase
    {
        public string GalleryCloudId { get; set; }
        public string TargetCloudId { get; set; }
        /// <summary>
        /// Starts empty rather than null, so a new link has every face enabled unless indexes are
        /// added.
        /// </summary>
        public List<int> DisabledFaceIndexes { get; set; } = new List<int>();
    }
}
