namespace GalriVio.EmailServiceLibrary.Core.Models.Api;

/// <summary>
/// How the email is sent: plain SMTP with stored credentials, or an OAuth-connected Gmail or
/// Outlook account.
/// </summary>
public enum EmailProvider
{
    Smtp,
    Gmail,
    Outlook
}
