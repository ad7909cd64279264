// Stands in for the result of a purchase in the RevenueCat purchases SDK: the transaction when
// the purchase completed, otherwise the error code.
namespace RevenueCat;

public sealed record PurchaseOutcome(StoreTransaction? Transaction, CustomerInfo CustomerInfo, PurchasesErrorCode? Error)
{
    public bool IsCompleted => Transaction is not null && Error is null;
}
