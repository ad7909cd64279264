namespace GalriVio.Client.AuthLibrary.UI.MAUI.Models;

/// <summary>
/// In-app purchase setup — per-platform RevenueCat SDK key.
/// </summary>
public sealed class RevenueCatSetupOptions
{
    /// <summary>RevenueCat public key for iOS/Mac Catalyst (Apple store via RevenueCat).</summary>
    public string? AppleKey { get; set; }

    /// <summary>RevenueCat public key for Android (Google Play via RevenueCat).</summary>
    public string? AndroidKey { get; set; }
}
