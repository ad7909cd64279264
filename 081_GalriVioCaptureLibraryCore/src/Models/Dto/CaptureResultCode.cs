/*
 * Lists capture and service outcomes with explicit numbers, so each code keeps its value if
 * members are reordered; None is zero, the default for an unset ResultCode, and Success is one.
 */
namespace GalriVio.CaptureLibrary.Core.Models.Dto;

public enum CaptureResultCode
{
    None = 0,
    Success = 1,
    NoCameraAvailable = 2,
    ImageNotfound = 3,
    ImportImageError = 4,
    IoError = 5,
    NotSupported = 6,
    CaptureNotFound = 7,
    CanceledByUser = 8,
    RequestNotValid = 9,
    DeviceLicenceNotFound = 10,
    LicenseNotFound = 11,
    CreateFailed = 12,
    Unauthorized = 13,
    AIServiceUnavailable = 14,
    InsufficientCredits = 15,
    DeviceNotFound = 16,
    UnknownError = 17,
    Timeout = 18,
    ServerError = 20,
    ApiLlmSettingsAnalysisFailed = 21,
    ApiLlmSettingsInvalidResponse = 22,
    ApiLlmBudgetExceeded = 23,
    TemplateMediaMissing = 24,
}
