/*
 * A package to buy; PurchaseProduct finds it again in the SDK by both identifiers.
 */
namespace GalriVio.Client.RevenueCatLibrary.Models
{
    public class PackageDto
    {
        public string Identifier { get; set; } = string.Empty;
        public string OfferingIdentifier { get; set; } = string.Empty;
        public ProductDto? Product { get; set; }
    }
}
