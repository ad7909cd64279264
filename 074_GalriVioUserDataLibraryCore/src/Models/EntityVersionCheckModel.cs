namespace GalriVio.UserDataLibrary.Core.Models;

// A row the client already holds, with its version, so the server can skip it when unchanged.
public class EntityVersionCheckModel
{
    public string CloudId { get; set; }

    public long VersionNumber { get; set; }
}
