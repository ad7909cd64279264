/*
 * Identifies, by ReaderId, the reader whose pending action is to be canceled.
 */
namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public class PaymentTerminalCancelActionRequest
{
    public string ReaderId { get; set; } = string.Empty;
}
