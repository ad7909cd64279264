namespace GalriVio.Client.AuthLibrary.Models
{
    /// <summary>
    /// Registers the device's push (FCM) token for the signed-in user.
    /// </summary>
    public class PushTokenRequest
    {
        public string Token { get; set; } = string.Empty;
    }
}
