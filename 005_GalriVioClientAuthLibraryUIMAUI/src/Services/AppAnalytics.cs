/*
 * Provides static helpers for sign-up, trial and purchase events; each one builds a named event
 * with key-value parameters and hands it to Send.
 */
using Microsoft.Maui.Devices;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Conversion events for the signup and purchase funnel.
    /// </summary>
    public static class AppAnalytics
    {
        public static void LogSignUp(string method = "otp")
            => Send("sign_up", ("method", method));

        public static void LogBeginTrial(string method = "otp")
            => Send("begin_trial", ("method", method));

        /// <summary>
        /// A blank currency falls back to "USD", and a null product or transaction id becomes an
        /// empty string, so no parameter value is null.
        /// </summary>
        public static void LogPurchase(double value, string currency, string productId = null, string transactionId = null)
            => Send("purchase",
                ("value", value),
                ("currency", string.IsNullOrWhiteSpace(currency) ? "USD" : currency),
                ("transaction_id", transactionId ?? string.Empty),
                ("item_id", productId ?? string.Empty));

        private static void Send(string name, params (string Key, object Value)[] parameters)
        {
        }
    }
}
