/*
 * Lists every outcome code that video-to-AI-video calls can report. Most codes from the license
 * and account group carry a Description, used as display text. The values are implicit and run in
 * order from 0. Adding or moving a member renumbers every member after it.
 */
using System.ComponentModel;

namespace GalriVio.VideoToAiVideoLibrary.Core.Enums;

/// <summary>
/// Counting from LicenseIsValid = 0, Success is 19, so default(VideoToAiVideoResultCode) is
/// LicenseIsValid and not Success.
/// </summary>
public enum VideoToAiVideoResultCode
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

    [Description("Successful")]
    Success,

    [Description("Service Unavailable")]
    ServiceUnavailable,

    /// <summary>
    /// From here through Conflict, no member has a Description attribute.
    /// </summary>
    CreateVideoToAiVideoFailed,
    VideoToAiVideoNotFound,

    ImageNotfound,

    JunctionNotFound,
    EventNotFound,
    NotAuthorized,
    RecognitionError,
    NoFaceFound,
    CreateVideoToAiVideoEventJuncFailed,
    GenerateRunFailed,
    ResultNotFound,
    TaskNotFound,
    TaskFailed,
    ProcessTimeout,
    NotEnoughCredits,
    Processing,
    VideoNotfound,
    WaitingForResult,
    FileDownloadError,
    FileUploadError,
    InsufficientCredits,
    Unauthorized,
    Conflict,
	[Description("Entity was deleted on the server (tombstone) — remove local copy")]
    Deleted,

	/// <summary>
	/// The duration limit exists only in this text; nothing in this enum enforces it.
	/// </summary>
	[Description("Input video is too long. Maximum supported input duration is about 8.7 seconds.")]
    InputVideoTooLong,

	[Description("This feature is not included in your plan.")]
    FeatureNotInPlan,

	/// <summary>
	/// As with the duration code, the 40 MB figure is message text only.
	/// </summary>
	[Description("Input video file is too large. Maximum supported input size is 40 MB.")]
    InputVideoTooLarge,

	[Description("The input or output was rejected by the content safety filter.")]
    ContentRejected,
    Timeout
}
