namespace GalriVio.UserDataLibrary.Core.Models.Event;

/// <summary>
/// One entry of the caller's event list.
/// </summary>
public class OwnEventItem
{
    public string CloudId { get; set; }

    public string Name { get; set; }

    public string LicenseId { get; set; }

    public DateTime UpdatedTime { get; set; }
}
