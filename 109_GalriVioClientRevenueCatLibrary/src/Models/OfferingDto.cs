namespace GalriVio.Client.RevenueCatLibrary.Models
{
    /// <summary>
    /// An offering configured in RevenueCat, with the packages it sells.
    /// </summary>
    public class OfferingDto
    {
        public string Identifier { get; set; } = string.Empty;
        public bool IsCurrent { get; set; }
        public List<PackageDto> AvailablePackages { get; set; } = new();
    }
}
