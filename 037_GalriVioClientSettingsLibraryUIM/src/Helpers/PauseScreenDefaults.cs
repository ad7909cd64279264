using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Helpers;

/// <summary>
/// Cihaza gonderilecek duraklama ekraninin varsayilan baslik/mesaj metinleri.
/// SettingsResource'taki <c>DefaultPauseTitle</c> / <c>DefaultPauseMessage</c>
/// anahtarlarindan cozulur.
///
/// Bu sinif bos/empty ASLA donmez; anahtar cozulemezse hazir (Ingilizce)
/// yedek metin doner.
///</summary>
public static class PauseScreenDefaults
{
    /// <summary>
    /// Keys are looked up in the "Settings" catalog. The English fallbacks are used whenever a key
    /// does not resolve.
    /// </summary>
    private const string TitleKey = "DefaultPauseTitle";
    private const string MessageKey = "DefaultPauseMessage";
    private const string TitleFallback = "We'll be back soon!";
    private const string MessageFallback = "We're taking a short 20-minute break. Thank you for your patience — we'll be back shortly!";

    /// <summary>
    /// Resolved on every read, so the text follows the current localization.
    /// </summary>
    public static string Title => Resolve(TitleKey, TitleFallback);

    public static string Message => Resolve(MessageKey, MessageFallback);

    /// <summary>
    /// Localization cozer; cozulemezse (ya da katalog anahtarin kendisini
    /// donerse) verilen hazir metni doner. Asla null/empty/key donmez.
    /// </summary>
    private static string Resolve(string key, string fallback)
    {
        try
        {
            var value = LocalizationService.GetValue(key, "Settings");
            return string.IsNullOrWhiteSpace(value) || value == key ? fallback : value;
        }
        catch
        {
            // Any exception from the lookup yields the fallback, so these properties never throw
            // from localization.
            return fallback;
        }
    }
}
