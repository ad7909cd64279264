/*
 * A video entity that starts as local-only: its constructor sets the sync status to LocalOnly.
 */
namespace GalriVio.Client.VideoProcessorLibrary.Models.Entities;

/// <summary>Geçici video varlığı.</summary>
public sealed class TransientVideoEntity : VideoLocalEntity
{
    public TransientVideoEntity()
    {
        CurrentSyncStatus = UserDataLibrary.Models.SyncStatus.LocalOnly;
    }
}
