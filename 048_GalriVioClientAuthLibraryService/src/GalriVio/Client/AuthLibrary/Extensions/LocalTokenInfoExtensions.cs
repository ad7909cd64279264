using GalriVio.Client.AuthLibrary.Services;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.LicensingLibrary.Core;

namespace GalriVio.Client.AuthLibrary.Extensions
{
    /// <summary>
    /// Licence checks on the stored token info. A missing licence allows nothing, and a plan
    /// whose subscription or trial has ended grants none of its features.
    /// </summary>
    public static class LocalTokenInfoExtensions
    {
        /// <summary>
        /// True when the plan grants the feature and the licence has not ended, or when a timed
        /// add-on for the feature is active now.
        /// </summary>
        public static bool IsFeatureAllowed(this LocalTokenInfo? info, string feature)
        {
            if (info is null || string.IsNullOrEmpty(feature))
                return false;

            return info.HasPlanFeature(feature) || FeatureAddOnGrants.IsGranted(feature);
        }

        /// <summary>
        /// True when the licence's plan lists the feature and the licence has not ended; timed
        /// add-ons do not count here.
        /// </summary>
        public static bool HasPlanFeature(this LocalTokenInfo? info, string feature)
        {
            if (info is null || string.IsNullOrEmpty(feature) || info.IsExpired())
                return false;

#pragma warning disable CS0618 // the subscription's list is filled alongside the plan's during the move
            var features = info.Plan?.AllowedFeaturesList ?? info.Subscription?.PlanAllowedFeatures;
#pragma warning restore CS0618
            return features?.Contains(feature) == true;
        }

        /// <summary>
        /// True for a trial: a subscription flagged as trial, or trial data without a subscription.
        /// </summary>
        public static bool IsTrialSubscription(this LocalTokenInfo? info)
        {
            if (info is null)
                return false;

            return info.Subscription?.IsTrial == true || (info.Subscription is null && info.Trial is not null);
        }

        /// <summary>
        /// When the licence ends: the subscription's period end, else the trial's end; null when
        /// neither is known.
        /// </summary>
        public static DateTime? GetExpirationTime(this LocalTokenInfo? info)
        {
            if (info is null)
                return null;
            if (info.Subscription is not null)
                return info.Subscription.CurrentPeriodEnd;
            return info.Trial?.TrialEndsAt;
        }

        /// <summary>
        /// For display only: true when the licence shows no end date (none known, or one far in the
        /// future), so days left read as unlimited.
        /// </summary>
        public static bool IsPerpetualForDisplay(this LocalTokenInfo? info)
        {
            if (info is null)
                return false;

            var end = info.GetExpirationTime();
            return end is null || end.Value.Year >= 9000;
        }

        /// <summary>
        /// The plan's name, else the subscription's product name; null when neither is set.
        /// </summary>
        public static string? GetPlanDisplayName(this LocalTokenInfo? info)
        {
            if (info is null)
                return null;
            if (!string.IsNullOrWhiteSpace(info.Plan?.Name))
                return info.Plan!.Name;
            return string.IsNullOrWhiteSpace(info.Subscription?.ProductName) ? null : info.Subscription!.ProductName;
        }

        public static bool IsWhiteLabelActive(this LocalTokenInfo? info)
            => info.IsFeatureAllowed(LicenseFeatureKeys.WhiteLabeling);

        /// <summary>
        /// State of the timed add-on for the feature (see <see cref="FeatureAddOnGrants"/>).
        /// </summary>
        public static FeatureAddOnStatus GetFeatureAddOnStatus(this LocalTokenInfo? info, string featureKey)
            => info is null ? FeatureAddOnStatus.None : FeatureAddOnGrants.GetStatus(featureKey);

        /// <summary>
        /// A licence has ended once its known end date has passed.
        /// </summary>
        private static bool IsExpired(this LocalTokenInfo info)
        {
            var end = info.GetExpirationTime();
            return end is not null && end.Value.ToUniversalTime() <= DateTime.UtcNow;
        }
    }
}
