/*
 * Records the outcome of one background-removal generation: completion and success flags, message,
 * result code, the result media's cloud id and type, and the run request that produced it. Its
 * constants repeat the run request's costs and five-second estimate.
 */
using GalriVio.BackgroundRemoverLibrary.Core.Enums;
using GalriVio.BackgroundRemoverLibrary.Core.Models.Api;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.BackgroundRemoverLibrary.Core.Models.Dto
{
    public class BackgroundRemoverGenerateResultDto
    {
        public const int RequiredCredits = 1;
        public const int RequiredTestCredits = 0;
        public const int EstimatedGenerationTimeSeconds = 5;
        public string? CloudId { get; set; }
        public bool Completed { get; set; }
        public bool Success { get; set; }
        public string? Message { get; set; }
        public string? ResultMediaCloudId { get; set; }
        public MediaType? ResultMediaType { get; set; }
        /// <summary>
        /// If never assigned, this reads as zero, which is LicenseIsValid.
        /// </summary>
        public BackgroundRemoverResultCode ResultCode { get; set; }
        public BackgroundRemoverGenerateRunRequest? Request { get; set; }
    }
}
