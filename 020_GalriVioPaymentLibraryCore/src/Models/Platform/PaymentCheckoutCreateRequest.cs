/*
 * Request that starts a checkout, whose response carries a QrUrl. It holds the event and session
 * ids, the items, a currency code and an idempotency key.
 */
namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public class PaymentCheckoutCreateRequest
{
    public string EventCloudId { get; set; } = string.Empty;
    public string SessionCloudId { get; set; } = string.Empty;
    public List<PlatformPaymentItem> Items { get; set; } = new List<PlatformPaymentItem>();
    public string Currency { get; set; } = string.Empty;
    /// <summary>
    /// Optional receipt destination.
    /// </summary>
    public string? ReceiptEmail { get; set; }
    /// <summary>
    /// Empty by default, so a caller that never sets it sends an empty key.
    /// </summary>
    public string IdempotencyKey { get; set; } = string.Empty;
}
