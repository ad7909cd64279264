using GalriVio.Client.RevenueCatLibrary.Enums;

namespace GalriVio.Client.RevenueCatLibrary.Models
{
    /// <summary>
    /// Result of a purchase: a success carries the store transaction, a failure its error status.
    /// </summary>
    public class PurchaseResultDto
    {
        public bool IsSuccess { get; set; }
        public StoreTransactionDto? Transaction { get; set; }
        public PurchaseErrorStatus ErrorStatus { get; set; }
    }
}
