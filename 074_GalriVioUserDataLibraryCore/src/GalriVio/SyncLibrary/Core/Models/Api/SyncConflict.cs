namespace GalriVio.SyncLibrary.Core.Models.Api;

// A row-level conflict the server reports on a write. Callers only count them.
public class SyncConflict
{
}
