/*
 * Outcome of a login attempt: success flag plus a message.
 */
namespace GalriVio.Client.AuthLibrary.UI.MAUI.Models
{
    public class LoginResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
