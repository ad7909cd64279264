// Stands in for RevenueCat.PurchasesErrorCode of the RevenueCat purchases SDK: why a purchase
// did not complete (only the code the stand-in gives).
namespace RevenueCat;

public enum PurchasesErrorCode
{
    PurchaseNotAllowedError,
}
