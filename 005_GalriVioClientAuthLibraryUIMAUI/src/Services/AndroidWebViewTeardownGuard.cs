namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services;

/// <summary>
/// Android'de BlazorWebView sökülürken (kök sayfa takası, activity kapanışı) WebView'ın
/// yok edilmiş bir nesneye erişmesine karşı koruma. Koruma yalnızca Android'de kurulur;
/// bu derleme Windows içindir ve orada korunacak bir şey yoktur, Install bir şey yapmaz.
/// </summary>
internal static class AndroidWebViewTeardownGuard
{
    /// <summary>
    /// Idempotent; AddAuthServices calls it once per registration.
    /// </summary>
    public static void Install()
    {
    }
}
