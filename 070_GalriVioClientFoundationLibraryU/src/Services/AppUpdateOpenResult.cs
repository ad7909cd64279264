namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Services;

/// <summary>
/// Outcome of AppUpdateService.OpenUpdateAsync.
/// </summary>
public enum AppUpdateOpenResult
{
    /// <summary>The download page was opened in the browser.</summary>
    Opened,
    /// <summary>No valid download link is known.</summary>
    NoDownloadLink,
    /// <summary>Another open is still in progress.</summary>
    AlreadyOpening,
    /// <summary>The launcher could not open the page.</summary>
    Failed
}
