using GalriVio.PaymentLibrary.Core.Enums;

namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public class PaymentReaderInfo
{
    public string ReaderId { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// Device type string reported for the card-reader hardware.
    /// </summary>
    public string? DeviceType { get; set; }

    /// <summary>
    /// Status defaults to Offline, the enum's zero value, until it is set.
    /// </summary>
    public PaymentReaderStatus Status { get; set; }
}
