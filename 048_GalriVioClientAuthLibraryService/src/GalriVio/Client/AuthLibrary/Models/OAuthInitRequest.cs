namespace GalriVio.Client.AuthLibrary.Models
{
    /// <summary>
    /// Starts a browser sign-in: where the provider redirects back, the state to expect and the PKCE challenge (S256).
    /// </summary>
    public class OAuthInitRequest
    {
        public string RedirectUri { get; set; } = string.Empty;
        public string State { get; set; } = string.Empty;
        public string CodeChallenge { get; set; } = string.Empty;
        public string CodeChallengeMethod { get; set; } = "S256";
    }
}
