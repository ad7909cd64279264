using System.ComponentModel;

namespace GalriVio.AiEffectLibrary.Core.Enums;

/// <summary>
/// Values are implicit, so order sets the numbers. DataEmpty is 0, so an unset code never reads
/// as Success. Append new codes at the end.
/// </summary>
public enum AiEffectResultCode
{
    DataEmpty,

    [Description("Successful")]
    Success,

    InputFileNotFound,
    OriginalApp,
    TimeoutError,

    EffectNotFound,
    EffectConflict,
    EffectAlreadyDeleted,
    EffectImagesNotFoundAnymoreInServer,
    EFFECT_OR_EVENT_NOT_FOUND,
    NotMatchingUser,

    ResultEntityNotFound,
    NotificationAutoCancel,
    GenerationCancelledBySign,
    GenerationFailedMarkedBySign,
    JobInTerminalFailedState,
    JobIDNotFoundInDatabase,

    [Description("The input or output was rejected by the content safety filter.")]
    ContentRejected
}
