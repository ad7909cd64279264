namespace GalriVio.Client.RevenueCatLibrary.Models
{
    /// <summary>
    /// The user's RevenueCat entitlements; an empty list means nothing was bought.
    /// </summary>
    public class CustomerInfoDto
    {
        public List<EntitlementInfoDto> Entitlements { get; set; } = new();
        public string? ManagementURL { get; set; }
    }
}
