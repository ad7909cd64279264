namespace GalriVio.Client.AuthLibrary.Models
{
    /// <summary>
    /// Renews the session with its refresh token.
    /// </summary>
    public class RefreshTokenRequest
    {
        public string RefreshToken { get; set; } = string.Empty;
    }
}
