/*
 * The Windows implementation of IRevenueCatPaywall logs a warning and throws
 * NotImplementedException when asked to present a paywall, and it ignores locale changes. Only the
 * internal RaisePurchaseCompleted fires PurchaseCompleted. It wraps the arguments and logs any
 * handler exception instead of letting it propagate.
 */
using GalriVio.Client.RevenueCatLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.RevenueCatLibrary.UI.MAUI.Models;
using Microsoft.Extensions.Logging;

namespace GalriVio.Client.RevenueCatLibrary.UI.MAUI.Services
{
    public class RevenueCatPaywall : IRevenueCatPaywall
    {
        private readonly ILogger<RevenueCatPaywall> _logger;

        public event EventHandler<PaywallPurchaseEventArgs> PurchaseCompleted;

        public RevenueCatPaywall(ILogger<RevenueCatPaywall> logger)
        {
            _logger = logger;
        }

        internal void RaisePurchaseCompleted(string productIdentifier, string transactionIdentifier)
        {
            try
            {
                // A null product identifier becomes an empty string. If one subscriber throws,
                // delegates later in the invocation list are not called, and the exception is
                // logged rather than reaching the caller.
                PurchaseCompleted?.Invoke(this, new PaywallPurchaseEventArgs
                {
                    ProductIdentifier = productIdentifier ?? string.Empty,
                    TransactionIdentifier = transactionIdentifier
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "PurchaseCompleted handler threw.");
            }
        }

        public void PresentPaywall(string offeringIdentifier = null, bool displayCloseButton = true)
        {
            _logger.LogWarning("RevenueCat Paywall is not yet supported on Windows.");
            // Callers on Windows must catch this exception or avoid calling PresentPaywall.
            throw new NotImplementedException("RevenueCat Paywall is not yet supported on Windows.");
        }

        public void SetPreferredLocale(string locale)
        {
        }
    }
}
