/*
 * The contract a paywall view exposes: its two settings as read-only values, and three methods
 * that report purchase, restore and close outcomes back to the view.
 */
using GalriVio.Client.RevenueCatLibrary.Models;
using Microsoft.Maui;

namespace GalriVio.Client.RevenueCatLibrary.UI.MAUI.Interfaces
{
    public interface IPaywallView : IView
    {
        string OfferingIdentifier { get; }
        bool DisplayCloseButton { get; }

        void OnPurchaseCompleted(CustomerInfoDto customerInfo);
        void OnRestoreCompleted(CustomerInfoDto customerInfo);
        void OnCloseRequested();
    }
}
