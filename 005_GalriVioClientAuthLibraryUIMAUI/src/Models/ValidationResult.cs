/*
 * Result of form validation: overall validity plus separate email, password and general error
 * messages.
 */
namespace GalriVio.Client.AuthLibrary.UI.MAUI.Models
{
    public class ValidationResult
    {
        public bool IsValid { get; set; }
        public string EmailError { get; set; }
        public string PasswordError { get; set; }
        public string GeneralError { get; set; }
    }
}
