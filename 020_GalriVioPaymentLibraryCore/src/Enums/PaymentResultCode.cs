namespace GalriVio.PaymentLibrary.Core.Enums;

/// <summary>
/// Outcome of a platform payment endpoint call.
/// </summary>
public enum PaymentResultCode
{
    /// <summary>
    /// Success is value 0, so an unset ResultCode reads as Success.
    /// </summary>
    Success,
    NotConfigured,
    InvalidAmount,
    UnsupportedCurrency,
    PaymentNotFound,
    ReaderNotFound,
    ReaderOffline,
    ProviderError,
    InvalidRequest,
    InvalidRegistrationCode,
    NotSandbox,
    NotPresentable
}
