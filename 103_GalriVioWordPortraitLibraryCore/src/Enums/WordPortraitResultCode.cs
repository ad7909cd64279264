namespace GalriVio.WordPortraitLibrary.Core.Enums;

/// <summary>
/// None is the first member, so a code that was never set reads as None.
/// </summary>
public enum WordPortraitResultCode
{
    None,
    Success,
    TestSuccess,
    TestWaitingApproval,
    TestBannedWarning,
    TestFailed,
    GenerateResultNoWordPortraitResultFound,
    GenerateResultTimedOut,
    GenerateResultGenerationFailed,
    GenerateResultBlocked,
    GenerateResultPermanentlyFailed,
    SourceVideoNotSupported,
    InputFileNotFound
}
