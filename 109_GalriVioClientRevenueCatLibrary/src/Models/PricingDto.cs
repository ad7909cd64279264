/*
 * A product's price and currency code, as RevenueCatBilling copies them.
 */
namespace GalriVio.Client.RevenueCatLibrary.Models
{
    public class PricingDto
    {
        public decimal Price { get; set; }
        public string CurrencyCode { get; set; } = string.Empty;
    }
}
