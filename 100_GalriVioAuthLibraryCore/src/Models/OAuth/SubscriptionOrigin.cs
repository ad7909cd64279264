/*
 * Where a plan was bought; OriginUnspecified, the first member, is the default value.
 */
namespace GalriVio.AuthLibrary.Core.Models.OAuth;

public enum SubscriptionOrigin
{
    OriginUnspecified,
    OriginAppStore,
    OriginWeb,
    OriginReseller,
    OriginDirectRc
}
