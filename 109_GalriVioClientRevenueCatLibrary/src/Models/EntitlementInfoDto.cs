/*
 * One RevenueCat entitlement, copied field by field from the SDK by RevenueCatBilling's
 * customer-info mapping.
 */
namespace GalriVio.Client.RevenueCatLibrary.Models
{
    public class EntitlementInfoDto
    {
        public string Identifier { get; set; } = string.Empty;
        public bool IsActive { get; set; }
        public bool WillRenew { get; set; }
        public DateTime? ExpirationDate { get; set; }
    }
}
