/*
 * Input options for a face swap run; the request counts DisabledFaceIndexes against the target's
 * faces when estimating time.
 */
namespace GalriVio.FaceSwapLibrary.Core.Models
{
    public class FaceSwapGenerateInputParameters
    {
        public List<int> DisabledFaceIndexes { get; set; }
    }
}
