namespace GalriVio.EmailServiceLibrary.Core.Models.Api;

public class EmailSendRequest
{
    public EmailProvider Provider { get; set; }

    /// <summary>
    /// Display name shown as the sender.
    /// </summary>
    public string? SenderName { get; set; }

    public string? SenderEmailAddress { get; set; }

    public string? ToEmailAddress { get; set; }

    public string? EmailSubject { get; set; }

    public string? HtmlContent { get; set; }

    /// <summary>
    /// Sends the media as an attachment instead of a link.
    /// </summary>
    public bool SendMediaAsAttachment { get; set; }

    /// <summary>
    /// OAuth access token for the Gmail and Outlook providers.
    /// </summary>
    public string? AccessToken { get; set; }

    /// <summary>
    /// SMTP settings, used by the Smtp provider only.
    /// </summary>
    public string? SmtpHost { get; set; }

    public int SmtpPort { get; set; }

    public string? SmtpUsername { get; set; }

    public string? SmtpPassword { get; set; }
}
