namespace GalriVio.Client.AuthLibrary.Models
{
    /// <summary>
    /// Signs in with the one-time code sent by email.
    /// </summary>
    public class VerifyOtpRequest
    {
        public string Email { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
        public string? HandoffToken { get; set; }
        public string? PreviousDeviceUniqueIdentifier { get; set; }
    }
}
