/*
 * Request body that wraps the whole gallery DTO to create.
 */
using GalriVio.FaceSwapLibrary.Core.Models.Dto;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class CreateNewGalleryRequest
    {
        public FaceSwapGalleryDtoModel GalleryDto { get; set; }
    }
}
