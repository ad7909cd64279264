using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.RemoteControlLibrary.Interfaces;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Localization;
using GalriVio.Client.SettingsLibrary.Interfaces;
using System.Globalization;

namespace GalriVio.Client.RemoteControlLibrary.UI.MAUI.Services;

/// <summary>
/// Misafir (guest) sayfasi metinleri: etkinlik seciliyse ayardaki ozel metin, bossa
/// .resx kaynagindaki yerellestirilmis varsayilan deger kullanilir.
/// </summary>
public static class RemoteControlGuestTexts
{
    /// <summary>Misafir medyasi beklenirken gosterilen metin (foto veya video).</summary>
    public static string WaitingForMedia(ISettingsService settings, bool video)
        => Read(settings, video ? "RemoteGuestWaitingVideoText" : "RemoteGuestWaitingPhotoText",
            video ? "RC_WaitVideo" : "RC_WaitPhoto");

    /// <summary>Telefondan odeme metni.</summary>
    public static string PayOnPhone(ISettingsService settings)
        => Read(settings, "RemoteGuestPayOnPhoneText", "RC_PayOnPhone");

    /// <summary>Telefondan yukleme metni.</summary>
    public static string UploadFromPhone(ISettingsService settings)
        => Read(settings, "RemoteGuestUploadFromPhoneText", "RC_UploadFromPhone");

    private static string Read(ISettingsService settings, string key, string resourceKey)
    {
        string? custom = null;
        // A failing settings lookup is ignored and falls through to the localized default.
        try { custom = settings.IsEventSelected() ? settings.GetValue<string>(key) : null; }
        catch { }

        if (!string.IsNullOrWhiteSpace(custom))
            return custom!;

        // The app's localization culture wins. The current UI culture is used only when no
        // LocalizationService instance exists.
        var culture = LocalizationService.Instance?.Culture ?? CultureInfo.CurrentUICulture;
        // A missing resource yields an empty string, never null.
        return RemoteControlResource.Get(resourceKey, culture) ?? string.Empty;
    }
}
