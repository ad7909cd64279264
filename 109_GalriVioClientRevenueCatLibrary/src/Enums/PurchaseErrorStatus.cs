namespace GalriVio.Client.RevenueCatLibrary.Enums
{
    /// <summary>
    /// Why a purchase did not complete; None when it did.
    /// </summary>
    public enum PurchaseErrorStatus
    {
        None,
        PurchaseNotAllowed,
        UnknownError,
    }
}
