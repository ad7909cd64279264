/*
 * Request for one gallery by cloud id, along with the version number the caller already holds.
 */
namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class GetFaceSwapGalleryRequest
    {
        public string CloudId { get; set; }
        public long CurrentServerVersion { get; set; }
    }
}
