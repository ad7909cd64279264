namespace GalriVio.PaymentLibrary.Core.Enums;

/// <summary>
/// How a platform payment was (or will be) collected.
/// </summary>
public enum PlatformPaymentMethod
{
    /// <summary>
    /// Qr is value 0, so an unset Method reads as Qr.
    /// </summary>
    Qr,
    Terminal
}
