/*
 * Starts a card-reader payment. It has the same fields as PaymentCheckoutCreateRequest plus the
 * ReaderId of the reader to use.
 */
namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public class PaymentTerminalProcessRequest
{
    public string EventCloudId { get; set; } = string.Empty;
    public string SessionCloudId { get; set; } = string.Empty;
    public List<PlatformPaymentItem> Items { get; set; } = new List<PlatformPaymentItem>();
    public string Currency { get; set; } = string.Empty;
    public string ReaderId { get; set; } = string.Empty;
    /// <summary>
    /// Optional receipt destination.
    /// </summary>
    public string? ReceiptEmail { get; set; }
    /// <summary>
    /// Defaults to empty, like the other non-nullable strings here.
    /// </summary>
    public string IdempotencyKey { get; set; } = string.Empty;
}
