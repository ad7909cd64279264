/*
 * Checks a licence token against a set of required features, turning each LicenseFeature value
 * into the key the licence uses and stopping at the first feature that is not allowed.
 */
using GalriVio.Client.AuthLibrary.Enums;
using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.LicensingLibrary.Core;

namespace GalriVio.Client.AuthLibrary.Helpers
{
    public static class LicenseValidator
    {
        /// <summary>
        /// True when the licence allows every required feature; no requirement needs no licence.
        /// </summary>
        public static bool HasRequiredFeatures(LocalTokenInfo? info, IEnumerable<LicenseFeature>? requiredFeatures)
        {
            if (requiredFeatures is null)
                return true;

            foreach (var feature in requiredFeatures)
            {
                if (!info.IsFeatureAllowed(FeatureKey(feature)))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Only WhitelabelingManagement and AiBackgroundCreator have keys; any other value throws
        /// ArgumentOutOfRangeException, so a new feature must be mapped here before it is checked.
        /// </summary>
        private static string FeatureKey(LicenseFeature feature) => feature switch
        {
            LicenseFeature.WhitelabelingManagement => LicenseFeatureKeys.WhiteLabeling,
            LicenseFeature.AiBackgroundCreator => LicenseFeatureKeys.AiFeatures,
            _ => throw new ArgumentOutOfRangeException(nameof(feature), feature, null),
        };
    }
}
