/*
 * A MAUI view that holds paywall settings as bindable properties and turns purchase, restore and
 * close outcomes into .NET events. Page markup or code sets OfferingIdentifier and
 * DisplayCloseButton. Code that holds the view as IPaywallView can read those settings and report
 * outcomes through the On methods, which forward each outcome to any subscribers.
 */
using GalriVio.Client.RevenueCatLibrary.Models;
using GalriVio.Client.RevenueCatLibrary.UI.MAUI.Interfaces;
using Microsoft.Maui.Controls;

namespace GalriVio.Client.RevenueCatLibrary.UI.MAUI.Controls
{
    public class PaywallView : View, IPaywallView
    {
        /// <summary>
        /// The default is null, and OneWay binding copies source values into the view but never
        /// writes them back.
        /// </summary>
        public static readonly BindableProperty OfferingIdentifierProperty =
            BindableProperty.Create(
                nameof(OfferingIdentifier),
                typeof(string),
                typeof(PaywallView),
                null,
                BindingMode.OneWay
            );

        public string OfferingIdentifier
        {
            get => (string)GetValue(OfferingIdentifierProperty);
            set => SetValue(OfferingIdentifierProperty, value);
        }

        /// <summary>
        /// The default is false here, while IRevenueCatPaywall.PresentPaywall defaults its own
        /// displayCloseButton parameter to true.
        /// </summary>
        public static readonly BindableProperty DisplayCloseButtonProperty =
            BindableProperty.Create(
                nameof(DisplayCloseButton),
                typeof(bool),
                typeof(PaywallView),
                false,
                BindingMode.OneWay
            );

        public bool DisplayCloseButton
        {
            get => (bool)GetValue(DisplayCloseButtonProperty);
            set => SetValue(DisplayCloseButtonProperty, value);
        }

        public event EventHandler<CustomerInfoDto> PurchaseCompleted;
        public event EventHandler<CustomerInfoDto> RestoreCompleted;
        public event EventHandler CloseRequested;

        public void OnPurchaseCompleted(CustomerInfoDto customerInfo)
        {
            // The null-conditional call makes raising the event a no-op when nobody has
            // subscribed, and the same holds for the other two On methods.
            PurchaseCompleted?.Invoke(this, customerInfo);
        }

        public void OnRestoreCompleted(CustomerInfoDto customerInfo)
        {
            RestoreCompleted?.Invoke(this, customerInfo);
        }

        public void OnCloseRequested()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
