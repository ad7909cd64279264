/*
 * Snapshot of one payment: its items, currency, status, QR or terminal method, long integer total,
 * nullable UTC paid and expiry times, and an optional failure reason.
 */
using GalriVio.PaymentLibrary.Core.Enums;

namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public class PlatformPaymentInfo
{
    public string PaymentId { get; set; } = string.Empty;
    public List<PlatformPaymentItem> Items { get; set; } = new List<PlatformPaymentItem>();
    public string Currency { get; set; } = string.Empty;
    public PlatformPaymentStatus Status { get; set; }
    public PlatformPaymentMethod Method { get; set; }
    public long AmountMinor { get; set; }
    public DateTime? PaidAtUtc { get; set; }
    public DateTime? ExpiresAtUtc { get; set; }
    public string? FailureReason { get; set; }
}
