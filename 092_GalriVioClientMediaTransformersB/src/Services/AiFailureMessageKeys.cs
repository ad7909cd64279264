/*
 * Turns server result-code names into message keys. ForOperatorTest runs the same mapping and then
 * swaps four of the keys for test-specific ones. IsProviderFault sorts the resulting keys.
 */
namespace GalriVio.Client.MediaTransformersBaseLibrary.Services
{
    public static class AiFailureMessageKeys
    {
        public const string ContentFiltered = "AiErrorContentFiltered";
        public const string NoFaceFound = "AiErrorNoFaceFound";
        public const string Timeout = "AiErrorTimeout";
        public const string GenerateFailed = "AiErrorGenerateFailed";
        public const string InputNotFound = "AiErrorInputNotFound";
        public const string InputVideoTooLong = "AiErrorInputVideoTooLong";
        public const string NotEnoughCredits = "AiErrorNotEnoughCredits";
        public const string FeatureNotInPlan = "AiErrorFeatureNotInPlan";
        public const string NotAuthorized = "AiErrorNotAuthorized";
        public const string Generic = "AiErrorGeneric";
        public const string ProviderDetail = "AiErrorProviderDetail";

        /// <summary>
        /// Matching is exact and case-sensitive. Several server names share one key, and any
        /// unlisted name, null included, yields Generic.
        /// </summary>
        public static string ForResultCode(string resultCodeName)
        {
            return resultCodeName switch
            {
                "ContentRejected" => ContentFiltered,
                "NoFaceFound" => NoFaceFound,
                "ProcessTimeout" => Timeout,
                "GenerateRunFailed" => GenerateFailed,
                "ImageNotfound" or "VideoNotfound" or "AiMotionVideoNotFound" => InputNotFound,
                "InputVideoTooLong" => InputVideoTooLong,
                "NotEnoughCredits" or "InsufficientCredits" => NotEnoughCredits,
                "FeatureNotInPlan" => FeatureNotInPlan,
                "NotAuthorized" or "Unauthorized" => NotAuthorized,
                _ => Generic
            };
        }

        /// <summary>
        /// For example, "InsufficientCredits" maps to NotEnoughCredits and then to
        /// "TestFailedNotEnoughCredits". Keys with no test variant, such as Timeout, pass through
        /// unchanged.
        /// </summary>
        public static string ForOperatorTest(string resultCodeName)
        {
            var key = ForResultCode(resultCodeName);
            return key switch
            {
                ContentFiltered => "TestFailedContentFiltered",
                NotEnoughCredits => "TestFailedNotEnoughCredits",
                NotAuthorized => "TestFailedNotAuthorized",
                NoFaceFound => "TestFailedNoFaceFound",
                _ => key
            };
        }

        /// <summary>
        /// True only for Generic, GenerateFailed and Timeout. Because unknown codes map to Generic,
        /// they also count as provider faults here.
        /// </summary>
        public static bool IsProviderFault(string key)
        {
            return key == Generic || key == GenerateFailed || key == Timeout;
        }
    }
}
