/*
 * Targets a payment by PaymentId for a test card presentation.
 */
namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public class PaymentTerminalTestPresentRequest
{
    public string PaymentId { get; set; } = string.Empty;
}
