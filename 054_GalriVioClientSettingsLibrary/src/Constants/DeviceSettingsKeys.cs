namespace GalriVio.Client.SettingsLibrary.Constants;

/// <summary>
/// Bu makineye özel tutulan ayar anahtarları (cihaz girişi).
/// </summary>
public static class DeviceSettingsKeys
{
    /// <summary>Guest ekranlarda zoom yüzdesi.</summary>
    public const string GuestScreenZoomPercent = "GuestScreenZoomPercent";

    /// <summary>Ayarlar ekranındaki sayfa animasyonları.</summary>
    public const string SettingsScreenAnimations = "SettingsScreenAnimations";
}
