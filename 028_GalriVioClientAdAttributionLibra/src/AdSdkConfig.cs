/*
 * Holds placeholder values for ad SDK credentials and a test that rejects blank values and any
 * value still carrying the placeholder prefix.
 */
using System;

namespace GalriVio.Client.AdAttributionLibrary.UI.MAUI.Services;

/// <summary>
/// Reklam-SDK yapılandırma tanımları.
/// </summary>
internal static class AdSdkConfig
{
    public const string MetaAppIdPlaceholder = "PASTE_META_APP_ID_HERE";
    public const string MetaClientTokenPlaceholder = "PASTE_META_CLIENT_TOKEN_HERE";
    public const string TikTokAppIdPlaceholder = "PASTE_TIKTOK_APP_ID_HERE";
    public const string TikTokAccessTokenPlaceholder = "PASTE_TIKTOK_ACCESS_TOKEN_HERE";
    public const string AppStoreAppIdPlaceholder = "PASTE_APP_STORE_APP_ID_HERE";

    /// <summary>
    /// Ordinal, case-sensitive prefix test: "PASTE_META_APP_ID_HERE" and "   " both give false,
    /// while any non-blank value not starting with "PASTE_" gives true.
    /// </summary>
    public static bool IsUsable(string value) =>
        !string.IsNullOrWhiteSpace(value) && !value.StartsWith("PASTE_", StringComparison.Ordinal);
}
