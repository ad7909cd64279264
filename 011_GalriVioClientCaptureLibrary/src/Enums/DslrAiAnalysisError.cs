namespace GalriVio.Client.CaptureLibrary.Enums;

/// <summary>
/// Why an AI analysis of the DSLR settings gave no suggestions; None on success.
/// </summary>
public enum DslrAiAnalysisError
{
    None,
    NoCapturedImage,
    UploadTimeout,
    NetworkError,
    ServiceUnavailable,
    Unauthorized,
    InsufficientCredits,
    BudgetExceeded,
    AiProviderError,
    LlmSchemaError,
    EmptyResponse,
}
