/*
 * Checks the IsFeatureAllowed extension on LocalTokenInfo. A feature counts only if the plan lists
 * it and the subscription's period end is still later than the current UTC time. A null licence
 * allows nothing.
 */
using GalriVio.Client.AuthLibrary.Extensions;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.LicensingLibrary.Core;

namespace GalriVio.Tests.Auth;

public class LicenceFeatureTests
{
    /// <summary>
    /// Builds a licence whose plan allows only Webcam and whose subscription ends at the given UTC
    /// time.
    /// </summary>
    private static LocalTokenInfo Licence(DateTime periodEnd) => new()
    {
        Plan = new LicensePlan { AllowedFeaturesList = { LicenseFeatureKeys.Webcam } },
        Subscription = new LocalSubscriptionInfo { CurrentPeriodEnd = periodEnd },
    };

    [Fact]
    public void Plan_feature_is_allowed_only_while_the_subscription_runs()
    {
        Assert.True(Licence(DateTime.UtcNow.AddDays(3)).IsFeatureAllowed(LicenseFeatureKeys.Webcam));
        Assert.False(Licence(DateTime.UtcNow.AddDays(3)).IsFeatureAllowed(LicenseFeatureKeys.Dslr));
        Assert.False(Licence(DateTime.UtcNow.AddDays(-1)).IsFeatureAllowed(LicenseFeatureKeys.Webcam));
    }

    [Fact]
    public void No_licence_allows_nothing()
    {
        LocalTokenInfo? none = null;
        Assert.False(none.IsFeatureAllowed(LicenseFeatureKeys.Webcam));
    }
}
