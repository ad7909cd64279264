/*
 * Registers a reader by its RegistrationCode and gives it a Label.
 */
namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public class PaymentReaderRegisterRequest
{
    public string RegistrationCode { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
}
