namespace GalriVio.Client.AdAttributionLibrary.UI.MAUI.Interfaces;

/// <summary>
/// Meta (Facebook) SDK'sının atıf zincirinin kullandığı yüzü.
/// </summary>
public interface IMetaSdk
{
    bool IsInitialized { get; }

    /// <summary>
    /// False while the app id and client token are missing; the chain then never sends events.
    /// </summary>
    bool IsConfigured { get; }

    /// <summary>ATT kararı verildi mi (izin ya da ret).</summary>
    bool IsTrackingDecided { get; }

    /// <summary>ATT istemi gösterilebilir mi.</summary>
    bool CanRequestTracking { get; }

    bool IsTrackingAuthorized { get; }

    string? AnonymousId { get; }

    /// <summary>
    /// Asks for tracking consent; true when it was granted.
    /// </summary>
    Task<bool> RequestTrackingAsync();

    Task InitializeAsync();

    void LogEvent(string eventName);

    void OpenUrl(string url);

    /// <summary>Null clears the e-mail.</summary>
    void SetUserEmail(string? email);
}
