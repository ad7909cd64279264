/*
 * Request body naming the payment to cancel by PaymentId.
 */
namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public class PaymentCancelRequest
{
    public string PaymentId { get; set; } = string.Empty;
}
