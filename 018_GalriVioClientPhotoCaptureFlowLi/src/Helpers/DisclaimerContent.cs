/*
 * Supplies the disclaimer title and HTML body from settings. It substitutes localized placeholders
 * when a value is null or empty or its read throws. A stored body is regex-unescaped and then
 * HTML-decoded before it is returned.
 */
using System.Net;
using System.Text.RegularExpressions;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Helpers;

public static class DisclaimerContent
{
    public static string Title(ISettingsService settings, SettingsL10n l10n)
    {
        try
        {
            var value = settings.GetValue<string?>("DisclaimerTitle");
            return string.IsNullOrEmpty(value) ? l10n["DisclaimerTitlePlaceholder"] : value;
        }
        catch { return l10n["DisclaimerTitlePlaceholder"]; }
    }

    public static string Html(ISettingsService settings, SettingsL10n l10n)
    {
        try
        {
            var raw = settings.GetValue<string?>("DisclaimerText");
            return string.IsNullOrEmpty(raw)
                ? "<p>" + l10n["DisclaimerTextPlaceholder"] + "</p>"
                : DecodeHtml(raw);
        }
        catch { return "<p>" + l10n["DisclaimerTextPlaceholder"] + "</p>"; }
    }

    /// <summary>
    /// `Regex.Unescape` first turns escape sequences such as \n into characters, then `HtmlDecode`
    /// turns entities such as &amp;lt; into markup. If either step throws, the stored text is
    /// returned unchanged.
    /// </summary>
    private static string DecodeHtml(string htmlContent)
    {
        if (string.IsNullOrEmpty(htmlContent)) return string.Empty;
        try { return WebUtility.HtmlDecode(Regex.Unescape(htmlContent)); }
        catch { return htmlContent; }
    }
}
