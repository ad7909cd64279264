/*
 * Pairs the success flag and message, which go to the base response, with the image entity that
 * the caller supplies for a created face swap target.
 */
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;

namespace GalriVio.Client.FaceSwapLibrary.Models
{
    public class CreateFaceSwapTargetResult : BasicResponse
    {
        public CreateFaceSwapTargetResult(bool success, ImageLocalEntity image, string message) : base(success, message)
        {
            Image = image;
        }

        public ImageLocalEntity Image { get; set; }
    }
}
