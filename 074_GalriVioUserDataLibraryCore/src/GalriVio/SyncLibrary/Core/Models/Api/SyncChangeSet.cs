namespace GalriVio.SyncLibrary.Core.Models.Api;

// The fields and list entries a client changed, against the server version it read.
public class SyncChangeSet
{
    public long BaseVersion { get; set; }

    public List<string> Fields { get; set; } = new();

    // List changes by list name.
    public Dictionary<string, List<SyncListItemChange>> Lists { get; set; } = new();
}
