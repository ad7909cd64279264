namespace GalriVio.SyncLibrary.Core.Models.Api;

/// <summary>
/// Item and Changes are unset until assigned; default! only silences nullable warnings.
/// </summary>
public class SyncWriteRequest<TDto>
{
    // The complete row to apply.
    public TDto Item { get; set; } = default!;

    // The server version the Item was read at.
    public long ExpectedServerVersion { get; set; }

    // The fields actually changed, grouped by field group.
    public SyncChangeSet Changes { get; set; } = default!;
}
