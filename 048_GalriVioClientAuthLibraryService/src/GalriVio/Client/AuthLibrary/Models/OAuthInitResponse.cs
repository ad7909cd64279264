using GalriVio.BaseClassLibrary.Core.Responses;

namespace GalriVio.Client.AuthLibrary.Models
{
    /// <summary>
    /// The provider's authorize page for a browser sign-in; its query carries the state sent.
    /// </summary>
    public class OAuthInitResponse : ApiResponse
    {
        public string? AuthorizeUrl { get; set; }
    }
}
