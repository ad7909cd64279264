namespace GalriVio.Client.AuthLibrary.Models
{
    /// <summary>
    /// Exchanges the authorization code of a browser sign-in for a session.
    /// </summary>
    public class OAuthCodeExchangeRequest
    {
        public string Code { get; set; } = string.Empty;
        public string State { get; set; } = string.Empty;
        public string CodeVerifier { get; set; } = string.Empty;
        public string RedirectUri { get; set; } = string.Empty;
        public string? HandoffToken { get; set; }
        public string? PreviousDeviceUniqueIdentifier { get; set; }
    }
}
