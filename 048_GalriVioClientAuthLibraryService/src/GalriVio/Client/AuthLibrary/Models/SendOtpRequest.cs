namespace GalriVio.Client.AuthLibrary.Models
{
    /// <summary>
    /// Asks for a one-time sign-in code by email.
    /// </summary>
    public class SendOtpRequest
    {
        public string Email { get; set; } = string.Empty;
    }
}
