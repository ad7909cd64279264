using GalriVio.Client.RevenueCatLibrary.UI.MAUI.Models;

namespace GalriVio.Client.RevenueCatLibrary.UI.MAUI.Interfaces
{
    public interface IRevenueCatPaywall
    {
        // Fires when a purchase in the displayed paywall completes
        event EventHandler<PaywallPurchaseEventArgs> PurchaseCompleted;

        /// <summary>
        /// offeringIdentifier defaults to null; the Windows implementation throws
        /// NotImplementedException.
        /// </summary>
        void PresentPaywall(string offeringIdentifier = null, bool displayCloseButton = true);
        void SetPreferredLocale(string locale);
    }
}
