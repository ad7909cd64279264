using System.Text.RegularExpressions;

namespace GalriVio.EmailServiceLibrary.Core.Helpers;

public class EmailHelper
{
    /// <summary>
    /// Checks the form name@domain.tld, e.g. ada@acme.com; spaces anywhere fail.
    /// </summary>
    public static bool IsValidEmail(string email)
    {
        if (string.IsNullOrWhiteSpace(email))
        {
            return false;
        }

        try
        {
            return Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
        catch
        {
            return false;
        }
    }
}
