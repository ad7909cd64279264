namespace GalriVio.Client.AdAttributionLibrary.UI.MAUI.Interfaces;

/// <summary>
/// TikTok Business SDK'sının atıf için kullanılan yüzü.
/// </summary>
public interface ITikTokSdk
{
    bool IsInitialized { get; }

    Task InitializeAsync();

    void Track(string eventName, IReadOnlyDictionary<string, object>? properties = null);

    void Identify(string externalId);

    void Logout();

    void Flush();
}
