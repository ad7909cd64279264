/*
 * Lists the outcomes an SMS send can report, and SmsSendResponse copies the code from its result
 * and uses its display name as the default message.
 */
namespace GalriVio.SmsServiceLibrary.Core.Models.Api
{
    public enum SmsResultCode
    {
        /// <summary>
        /// Responses fall back to this when no result is supplied.
        /// </summary>
        Unknown = 0,
        Success = 1,
        InvalidSenderPhoneNumber = 2,
        InvalidToPhoneNumber = 3,
        InvalidMessage = 4,
        InsufficientCredits = 5,
        ServiceUnavailable = 6,
        InternalError = 7,
        RequestIsNotValid = 8,
        LicenseIsNotValid = 9,
        SessionNotFound = 10,
        InvalidProviderConfiguration = 11,
        AuthenticationException = 12,
        ProviderApiError = 13,
        SendQuotaExceeded = 14,
        MissingAccessToken = 15,
        MissingProviderCredentials = 16
    }
}
