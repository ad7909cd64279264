/*
 * Lists the outcome codes that background-remover responses and result DTOs carry. The response
 * constructors turn a code into default message text through DisplayName. The Description
 * attributes supply readable text for the codes up to ServiceUnavailable and for ContentRejected.
 * The remaining codes have no Description.
 */
using System.ComponentModel;

namespace GalriVio.BackgroundRemoverLibrary.Core.Enums
{
    /// <summary>
    /// Every member has an explicit value, so reordering members does not change the integers. The
    /// values skip 39 to 42 and 46, so a new member must use a value that is still free.
    /// </summary>
    public enum BackgroundRemoverResultCode
    {
        [Description("License Is Valid")]
        LicenseIsValid = 0,
        [Description("License is not valid. Try copy/paste.")]
        LicenseIsNotValid = 1,
        [Description("License time exceeded. Renew yoru subscription.")]
        LicenseTimeExceeded = 2,
        [Description("Token Is Not Valid")]
        TokenIsNotValid = 3,
        [Description("Token Time Exceeded")]
        TokenTimeExceeded = 4,
        [Description("User does not exist. Check your email address is correct.")]
        UserDoesNotExist = 5,
        [Description("App does Not Exist")]
        AppDoesNotExist = 6,
        [Description("User Create Error")]
        UserCreateError = 7,
        [Description("There is an account with this email.")]
        NonTrialAccountAlreadyExists = 8,
        [Description("Device Used Before")]
        DeviceAlreadyUsedWithLicense = 9,
        [Description("Trial Time Exceeded")]
        TrialTimeExceeded = 10,
        [Description("License code sent to your email address.")]
        LicenseCodeSent = 11,
        [Description("Error Occurred While Sending Email")]
        EmailSendError = 12,
        [Description("Unknown Error Occurred")]
        UnknownError = 13,
        [Description("Trial User Not Created")]
        TrialLicenseError = 14,
        [Description("Email Address Is Not Valid")]
        EmailIsNotValid = 15,
        [Description("Email is already sent.")]
        EmailSendLimitExceeded = 16,
        [Description("Request Is Not Valid")]
        RequestIsNotValid = 17,
        [Description("Device Logged Out")]
        DeviceLoggedOut = 18,
        /// <summary>
        /// Success is 19, in the middle of the range, so no code can be judged a success by
        /// comparing it with zero.
        /// </summary>
        [Description("Successful")]
        Success = 19,
        [Description("Service Unavailable")]
        ServiceUnavailable = 20,
        /// <summary>
        /// From here on, only ContentRejected carries a Description attribute.
        /// </summary>
        CreateBackgroundRemoverFailed = 21,
        BackgroundRemoverNotFound = 22,
        ImageNotfound = 23,
        EventNotFound = 24,
        NotAuthorized = 25,
        GenerateRunFailed = 26,
        ResultNotFound = 27,
        TaskNotFound = 28,
        TaskFailed = 29,
        ProcessTimeout = 30,
        NotEnoughCredits = 31,
        Processing = 32,
        VideoNotfound = 33,
        WaitingForResult = 34,
        FileDownloadError = 35,
        FileUploadError = 36,
        ImageImportFailed = 37,
        [Description("The input or output was rejected by the content safety filter.")]
        ContentRejected = 38,
        GenerationFailedUnexpected = 43,
        GetResultTimeout = 44,
        /// <summary>
        /// None is an ordinary member with value 45; it is not the enum's default value.
        /// </summary>
        None = 45,
        Queued = 47,
        Timeout = 48,
    }
}
