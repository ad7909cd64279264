namespace GalriVio.Client.AuthLibrary.Models
{
    /// <summary>
    /// Asks for a signed link to a web target.
    /// </summary>
    public class SignedLinkRequest
    {
        public string Target { get; set; } = string.Empty;
    }
}
