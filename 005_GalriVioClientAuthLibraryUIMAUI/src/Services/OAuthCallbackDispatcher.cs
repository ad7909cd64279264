/*
 * Routes incoming callback URLs. The product's LinkHandler gets the first look, and any URL it
 * declines or throws on goes to AuthService.HandleOAuthCallback. Each outcome is written to
 * startup diagnostics, and no exception escapes. LinkHandler is static, so it applies to every
 * dispatch after assignment. FindCallbackInCommandLine picks a matching URL out of the process
 * arguments.
 */
using System;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Gelen geri donus baglantilarini once urunun isleyicisine, o almazsa OAuth akisina iletir.
    /// </summary>
    public static class OAuthCallbackDispatcher
    {
        /// <summary>
        /// Urunun baglanti isleyicisi; baglantiyi kendisi islerse true dondurur.
        /// </summary>
        public static Func<string, string, bool> LinkHandler { get; set; }

        public static void Dispatch(string url, string source)
        {
            // A blank URL is dropped without logging or delivery.
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }

            // Copying to a local lets the null check and the call use the same delegate, even if
            // LinkHandler is reassigned in between.
            var handler = LinkHandler;
            if (handler != null)
            {
                try
                {
                    if (handler(url, source))
                    {
                        GalriVio.Client.FoundationLibrary.UI.MAUI.Diagnostics.StartupDiagnostics.Write(
                            "OAuthCallback",
                            null,
                            $"urun baglantisi, OAuth'a verilmedi ({source})");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // A handler that throws is logged, and the URL still goes to OAuth, the same
                    // as when the handler returns false.
                    GalriVio.Client.FoundationLibrary.UI.MAUI.Diagnostics.StartupDiagnostics.Write("OAuthCallback.LinkHandler", ex);
                }
            }

            try
            {
                GalriVio.Client.AuthLibrary.Services.AuthService.HandleOAuthCallback(url, source);
                GalriVio.Client.FoundationLibrary.UI.MAUI.Diagnostics.StartupDiagnostics.Write(
                    "OAuthCallback",
                    null,
                    $"teslim edildi ({source})");
            }
            catch (Exception ex)
            {
                // OAuth delivery errors are logged only, so callers of Dispatch never see a
                // failure.
                GalriVio.Client.FoundationLibrary.UI.MAUI.Diagnostics.StartupDiagnostics.Write("OAuthCallback", ex);
            }
        }

        /// <summary>
        /// Komut satiri argumanlari icinde verilen semayla baslayan ilk baglantiyi dondurur.
        /// </summary>
        public static string FindCallbackInCommandLine(string scheme)
        {
            var prefix = scheme + ":";
            foreach (var arg in Environment.GetCommandLineArgs())
            {
                if (arg.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return arg;
                }
            }

            return null;
        }
    }
}
