/*
 * One carry-over entry: session and event local ids, session-price and print payments, and
 * creation time.
 */
namespace GalriVio.Client.PaymentLibrary.UI.MAUI.Models;

public class PaymentCarryOverRecord
{
    public int SessionLocalId { get; set; }
    public int EventLocalId { get; set; }
    public bool SessionPricePaid { get; set; }
    public int PrintPaidCount { get; set; }
    public DateTime CreatedUtc { get; set; }
}
