/*
 * Looks up payments by PaymentId or by SessionCloudId; both are nullable.
 */
namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public class PaymentStatusRequest
{
    public string? PaymentId { get; set; }
    public string? SessionCloudId { get; set; }
}
