/*
 * Pairs a currency Code with its minimum amount, stored as a long.
 */
namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public class PaymentCurrencyConfig
{
    public string Code { get; set; } = string.Empty;
    public long MinAmountMinor { get; set; }
}
