/*
 * One line of a payment: the product, a quantity that starts at 1, and a unit amount.
 */
using GalriVio.PaymentLibrary.Core.Enums;

namespace GalriVio.PaymentLibrary.Core.Models.Platform;

public class PlatformPaymentItem
{
    public PlatformPaymentProduct Product { get; set; }
    public int Quantity { get; set; } = 1;
    public long UnitAmountMinor { get; set; }
}
