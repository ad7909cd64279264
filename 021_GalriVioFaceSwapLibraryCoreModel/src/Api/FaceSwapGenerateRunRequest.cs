/*
 * Run request for a face swap on a target, adding a time estimate and a credit cost to the shared
 * generation request base.
 */
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api
{
    public class FaceSwapGenerateRunRequest : MediaTransformerGenerateRunRequestBase<FaceSwapGenerateInputParameters, FaceSwapTargetDtoModel>
    {
        const int FaceSwapTime = 12;
        const float FaceSwapCredits = 1.0f;

        /// <summary>
        /// Detected faces minus disabled ones, counting 1 face when there is no face list. Example:
        /// 4 faces with 1 disabled gives 3.
        /// </summary>
        private int faceswapCount => (Data?.FaceDetails?.Count ?? 1) - (InputParameters?.DisabledFaceIndexes?.Count ?? 0);

        public override int EstimatedGenerationTimeSeconds
        {
            get
            {
                if (Data == null)
                    return FaceSwapTime; // Default to 12 seconds if no data
                
                if (Data?.FaceDetails == null || Data.FaceDetails.Count == 0)
                    return 5;

                if (InputParameters?.DisabledFaceIndexes == null || InputParameters.DisabledFaceIndexes.Count == 0)
                    return Data.FaceDetails.Count * FaceSwapTime;

                // Example: 3 faces with 1 disabled gives 2 × 12 = 24, capped at 18. Without
                // disabled faces the product is not capped, so 3 faces give 36.
                return (int)Math.Min(faceswapCount * FaceSwapTime, 18); // Max 18 seconds for disabled faces
            }
        }

        /// <summary>
        /// Both branches give 1.0, so each run costs one credit, test or not.
        /// </summary>
        public override float RequiredCredits => IsTestRequest ? FaceSwapCredits : FaceSwapCredits;
    }
}
