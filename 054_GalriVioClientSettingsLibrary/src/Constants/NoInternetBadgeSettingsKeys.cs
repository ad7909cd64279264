using System;

namespace GalriVio.Client.SettingsLibrary.Constants;

/// <summary>
/// Geriye dönük derleme uyumluluğu: eski kodlar hâlâ <c>NoInternetBadgeSettingsKeys.ShowNoInternetBadge</c>
/// kullanabilir. Yeni kod <c>SettingsBaseKeys.ScreenSettings.ShowNoInternetBadge</c> kullanmalıdır.
/// </summary>
[Obsolete("SettingsBaseKeys.ScreenSettings.ShowNoInternetBadge (GalriVio.SettingsLibrary.Core 1.1.0) kullanin.")]
public static class NoInternetBadgeSettingsKeys
{
    /// <summary>
    /// This is the stored key text; changing it would detach settings already saved under this
    /// name.
    /// </summary>
    public const string ShowNoInternetBadge = "ShowNoInternetBadge";
}
