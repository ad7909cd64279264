namespace GalriVio.SyncLibrary.Core.Models.Api;

// One entry of a changed list, named by its key.
public class SyncListItemChange
{
    public string Key { get; set; }

    public SyncListOp Op { get; set; }
}
