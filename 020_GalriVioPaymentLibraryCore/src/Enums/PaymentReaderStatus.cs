namespace GalriVio.PaymentLibrary.Core.Enums;

/// <summary>
/// Connectivity status of a Stripe card reader.
/// </summary>
public enum PaymentReaderStatus
{
    /// <summary>
    /// Offline is value 0, so an unset Status reads as Offline.
    /// </summary>
    Offline,
    Online
}
