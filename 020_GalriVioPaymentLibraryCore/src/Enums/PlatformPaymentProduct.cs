namespace GalriVio.PaymentLibrary.Core.Enums;

/// <summary>
/// Product a payment item refers to.
/// </summary>
public enum PlatformPaymentProduct
{
    /// <summary>
    /// Print is value 0, so it is the default for an unset Product.
    /// </summary>
    Print,
    Download
}
