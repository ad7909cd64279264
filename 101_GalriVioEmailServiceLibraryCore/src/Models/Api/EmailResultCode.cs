namespace GalriVio.EmailServiceLibrary.Core.Models.Api;

/// <summary>
/// Null is the first member, so a code that was never set reads as Null.
/// </summary>
public enum EmailResultCode
{
    Null,
    OK,
    Success,
    /// <summary>
    /// A mail the API accepted. The send path reads it under both names: the e-mail tab's test send
    /// as MediaProcessingSuccess, the send service's completion dialog as EmailSuccessfullyQueued.
    /// </summary>
    MediaProcessingSuccess = 4,
    EmailSuccessfullyQueued = MediaProcessingSuccess,
    InvalidSenderEmailAddress,
    InvalidToEmailAddress,
    OAuthAccessTokenMissing,
    UnknownGeneralError
}
