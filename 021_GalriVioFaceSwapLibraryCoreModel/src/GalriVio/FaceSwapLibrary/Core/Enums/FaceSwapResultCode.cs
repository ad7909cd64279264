/*
 * Enumerates outcomes of licensing, account, gallery and generation operations. Members are
 * numbered implicitly from zero in declaration order, and many carry a Description attribute with
 * user-facing text.
 */
using System.ComponentModel;

namespace GalriVio.FaceSwapLibrary.Core.Enums;

public enum FaceSwapResultCode
{
  /// <summary>
  /// Success has value 0, so it is also the value of an unset FaceSwapResultCode field,
  /// default(FaceSwapResultCode).
  /// </summary>
  [Description("Successful")]
  Success,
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
  [Description("Service Unavailable")]
  ServiceUnavailable,
  /// <summary>
  /// CreateGalleryFailed through Conflict carry no Description attribute; the four members right
  /// after Conflict do.
  /// </summary>
  CreateGalleryFailed, 
  GalleryNotFound,
  ImageNotfound,
  JunctionNotFound,
  EventNotFound,
  NotAuthorized,
  RecognitionError,
  NoFaceFound,
  TargetNotFound,
  FaceDetectionFailed,
  GenerateRunFailed,
  ResultNotFound,
  ProcessTimeout,
  InsufficientCredits,
  Unauthorized,
  Conflict,
  [Description("Entity was deleted on the server (tombstone) — remove local copy")]
  Deleted,
  [Description("This gallery is a purchased package and cannot be deleted.")]
  PurchasedPackageNotDeletable,
  [Description("This feature is not included in your plan.")]
  FeatureNotInPlan,
  [Description("The input or output was rejected by the content safety filter.")]
  ContentRejected,
  /// <summary>
  /// ActionNotValidYouAreNotOwner and every member after it again have no Description attribute.
  /// </summary>
  ActionNotValidYouAreNotOwner,
  ConnectionAlreadyExists,
  DurianRuntimeError,
  GenerationTimedOut,
  Pending,
  RelatedEntityNotFound,
  /// <summary>
  /// No value is explicit, so inserting or reordering members shifts the number of every later
  /// member. Appending new members after this one keeps stored or serialized numeric codes stable.
  /// </summary>
  TransformerNotSupportAudio
}
