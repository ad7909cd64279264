/*
 * Event data for a completed paywall purchase, where ProductIdentifier starts as an empty string
 * and TransactionIdentifier may be null.
 */
namespace GalriVio.Client.RevenueCatLibrary.UI.MAUI.Models
{
    public class PaywallPurchaseEventArgs : EventArgs
    {
        public string ProductIdentifier { get; init; } = string.Empty;
        public string? TransactionIdentifier { get; init; }
    }
}
