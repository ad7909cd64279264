namespace GalriVio.SessionManagementLibrary.Core.Models;

/// <summary>
/// Suite-wide web address constants — the single source of truth for hostnames used
/// across the apps (payment return pages, microsite navigation). Values previously duplicated
/// into each consumer as local <c>const string</c>s, drifting independently.
/// </summary>
public static class DomainInfo
{
    /// <summary>Primary guest-sharing web address.</summary>
    public const string ActivationShareAddress = "https://v3.guestsite.example/";
}
