using GalriVio.BaseClassLibrary.Core.Responses;

namespace GalriVio.Client.AuthLibrary.Models
{
    /// <summary>
    /// A signed link that opens a web page already signed in as the user.
    /// </summary>
    public class SignedLinkResponse : ApiResponse
    {
        public string? Url { get; set; }
    }
}
