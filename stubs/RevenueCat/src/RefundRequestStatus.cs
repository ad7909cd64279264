// Stands in for RevenueCat.RefundRequestStatus of the RevenueCat purchases SDK: the outcome of
// a refund request.
namespace RevenueCat;

public enum RefundRequestStatus
{
    Success,
    UserCancelled,
    Error,
}
