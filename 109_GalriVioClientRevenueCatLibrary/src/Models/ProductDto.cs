namespace GalriVio.Client.RevenueCatLibrary.Models
{
    public class ProductDto
    {
        /// <summary>
        /// Store product id; the paywall keys its price map by it.
        /// </summary>
        public string Sku { get; set; } = string.Empty;
        public PricingDto? Pricing { get; set; }
    }
}
