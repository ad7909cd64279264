/*
 * The store transaction of a successful purchase, filled from the SDK's outcome in
 * PurchaseProduct.
 */
namespace GalriVio.Client.RevenueCatLibrary.Models
{
    public class StoreTransactionDto
    {
        public string TransactionIdentifier { get; set; } = string.Empty;
        public string ProductIdentifier { get; set; } = string.Empty;
        public DateTime PurchaseDate { get; set; }
    }
}
