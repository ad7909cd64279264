using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models.Api;

namespace GalriVio.FaceSwapLibrary.Core.Models.Dto
{
    /// <summary>
    /// Result of the face swap generation process
    /// </summary>
    public class FaceSwapGenerateResultDto
    {
        /// <summary>
        /// CloudId of the FaceSwapGenerateResult entity
        /// </summary>
        public string CloudId { get; set; }

        /// <summary>
        /// Request that was sent to generate the result
        /// </summary>
        public FaceSwapGenerateRunRequest Request { get; set; }

        /// <summary>
        /// Indicates if the generation process has been completed
        /// </summary>
        public bool Completed { get; set; }

        /// <summary>
        /// Indicates if the generation was successful
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// CloudId of the resulting image
        /// </summary>
        public string ResultImageCloudId { get; set; }

        /// <summary>
        /// Total number of faces that were swapped in the target image
        /// </summary>
        public int FaceSwapCount { get; set; }

        /// <summary>
        /// Total number of credits consumed
        /// </summary>
        public float CreditsConsumed { get; set; }

        /// <summary>
        /// Status message. Can be user-friendly or debug-specific.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Result code from the FaceSwap enum
        /// </summary>
        public FaceSwapResultCode ResultCode { get; set; }
    }
}
