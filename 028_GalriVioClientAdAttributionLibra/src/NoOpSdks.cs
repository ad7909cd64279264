/*
 * No-op implementations of IMetaSdk and ITikTokSdk: every method returns at once and no state
 * changes.
 */
using GalriVio.Client.AdAttributionLibrary.UI.MAUI.Interfaces;

namespace GalriVio.Client.AdAttributionLibrary.UI.MAUI.Services;

/// <summary>
/// Platform SDK'sı olmadığında kullanılan no-op Meta SDK'sı.
/// <see cref="IsConfigured"/> her zaman false.
/// </summary>
internal sealed class NoOpMetaSdk : IMetaSdk
{
    /// <summary>
    /// Reports not initialized and not configured, with consent already decided and no prompt
    /// allowed. MetaAttribution therefore skips the consent request, ends on its unconfigured path
    /// and only queues events.
    /// </summary>
    public bool IsInitialized => false;
    public bool IsConfigured => false;
    public bool IsTrackingDecided => true;
    public bool CanRequestTracking => false;
    public string? AnonymousId => null;

    public Task<bool> RequestTrackingAsync() => Task.FromResult(false);
    public Task InitializeAsync() => Task.CompletedTask;
    public void LogEvent(string eventName) { }
    public void OpenUrl(string url) { }

    public bool IsTrackingAuthorized => false;
    public void SetUserEmail(string? email) { }
}

/// <summary>
/// Platform SDK'sı olmadığında kullanılan no-op TikTok SDK'sı.
/// </summary>
internal sealed class NoOpTikTokSdk : ITikTokSdk
{
    /// <summary>
    /// Stays false even after InitializeAsync completes.
    /// </summary>
    public bool IsInitialized => false;
    public Task InitializeAsync() => Task.CompletedTask;
    public void Track(string eventName, IReadOnlyDictionary<string, object>? properties = null) { }
    public void Identify(string externalId) { }
    public void Logout() { }
    public void Flush() { }
}
