namespace GalriVio.EmailServiceLibrary.Core.Models.Api;

/// <summary>
/// Null is the first member, so a code that was never set reads as Null.
/// </summary>
public enum EmailResultCode
{
    Null,
    OK,
    Success,
    MediaProcessingSuccess,
    EmailSuccessfullyQueued,
    InvalidSenderEmailAddress,
    InvalidToEmailAddress,
    OAuthAccessTokenMissing,
    UnknownGeneralError
}
