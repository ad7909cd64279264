/*
 * Result codes carried by TemplateResponse and its subclasses, spanning license, token, user,
 * email and device checks as well as template, event, face recognition, task and credit outcomes.
 * Members before CreateTemplateFailed carry a Description text; later ones, apart from Deleted,
 * have none. Values are implicit by position, so inserting a member anywhere shifts every later
 * number.
 */
using System.ComponentModel;

namespace GalriVio.TemplateManagementLibrary.Core.Enums;

/// <summary>
/// İşlem sonucu kodları
/// </summary>
public enum TemplateResultCode
{
    /// <summary>
    /// LicenseIsValid is value 0, so a response built with a parameterless constructor holds this
    /// code rather than Success until ResultCode is assigned.
    /// </summary>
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
    /// Success is value 19; every SuccessResponse factory in the response classes passes this code.
    /// </summary>
    [Description("Successful")] 
    Success, 
    [Description("Service Unavailable")] 
    ServiceUnavailable,
    CreateTemplateFailed,
    TemplateNotFound,
    ImageNotfound,
    JunctionNotFound,
    EventNotFound,
    NotAuthorized,
    RecognitionError,
    NoFaceFound,
    CreateTemplateEventJuncFailed,
    GenerateRunFailed,
    ResultNotFound,
    TaskNotFound,
    TaskFailed,
    ProcessTimeout,
    NotEnoughCredits,
    Processing,
    InsufficientCredits,
    Conflict,
    Unauthorized,
    [Description("Entity was deleted on the server (tombstone) — remove local copy")]
    Deleted,
    UnknownRelatedEntityPassed
}
