/*
 * Enumerates the outcome codes carried by the AI motion responses. Licensing, account and email
 * outcomes come first, then Success and ServiceUnavailable, then video, task, credit, sync and
 * content outcomes. Members have implicit sequential values starting at LicenseIsValid = 0, so
 * inserting or reordering a member shifts the numeric value of every member after it. Description
 * texts supply readable wording, and many of the later members have none.
 */
using System.ComponentModel;

namespace GalriVio.AiMotionVideoLibrary.Core.Enums
{
    public enum  AiMotionVideoResultCode
    {
        [Description("License Is Valid")]
        LicenseIsValid,
        [Description("License is not valid. Try copy/paste.")]
        LicenseIsNotValid,
        [Description("License time exceeded. Renew yoru subscription.")]
        LicenseTimeExceeded,
        [Description("Token Is Not Valid")]
        TokenIsNotValid,
        [Description("Token Time Exceeded")]
        TokenTimeExceeded,
        [Description("User does not exist. Check your email address is correct.")]
        UserDoesNotExist,
        [Description("App does Not Exist")]
        AppDoesNotExist,
        [Description("User Create Error")]
        UserCreateError,
        [Description("There is an account with this email.")]
        NonTrialAccountAlreadyExists,
        [Description("Device Used Before")]
        DeviceAlreadyUsedWithLicense,
        [Description("Trial Time Exceeded")]
        TrialTimeExceeded,
        [Description("License code sent to your email address.")]
        LicenseCodeSent,
        [Description("Error Occurred While Sending Email")]
        EmailSendError,
        [Description("Unknown Error Occurred")]
        UnknownError,
        [Description("Trial User Not Created")]
        TrialLicenseError,
        [Description("Email Address Is Not Valid")]
        EmailIsNotValid,
        [Description("Email is already sent.")]
        EmailSendLimitExceeded,
        [Description("Request Is Not Valid")]
        RequestIsNotValid,
        [Description("Device Logged Out")]
        DeviceLoggedOut,
        /// <summary>
        /// By position this is 19, and ServiceUnavailable is 20.
        /// </summary>
        [Description("Successful")]
        Success,
        
        [Description("Service Unavailable")]
        ServiceUnavailable,
        
        /// <summary>
        /// Members from here through Conflict carry no Description attribute.
        /// </summary>
        CreateAiMotionVideoFailed,
        AiMotionVideoNotFound,
        ImageNotfound,
        JunctionNotFound,
        EventNotFound,
        NotAuthorized,
        RecognitionError,
        NoFaceFound,
        CreateAiMotionVideoEventJuncFailed,
        GenerateRunFailed,
        ResultNotFound,
        TaskNotFound,
        TaskFailed,
        ProcessTimeout,
        NotEnoughCredits,
        /// <summary>
        /// Processing and WaitingForResult sit among the failure codes; the enum does not group
        /// in-progress states apart from errors.
        /// </summary>
        Processing,
        VideoNotfound,
        WaitingForResult,
        FileDownloadError,
        FileUploadError ,
        InsufficientCredits,
        Unauthorized,
        Conflict,
        [Description("Entity was deleted on the server (tombstone) — remove local copy")]
        Deleted,
        [Description("This feature is not included in your plan.")]
        FeatureNotInPlan,
        [Description("The input or output was rejected by the content safety filter.")]
        ContentRejected,
        /// <summary>
        /// These three members have type-prefixed names and no Description.
        /// </summary>
        AiMotionVideoCloudSyncService_OtherRequestAlreadyRunning,
        AiMotionVideoCloudSyncService_ResultIsError,
        AiMotionVideoResultCloudSyncService_GenerateResult_LocalTimeout,
        /// <summary>
        /// None is 50, not 0, so a ResultCode left at its default reads as LicenseIsValid rather
        /// than None.
        /// </summary>
        None,
        PreTransformFailed
        
        
        
        
    }
}
