/*
 * Holds the local-database and cloud identity of a synced entity together with its timestamps,
 * deletion flag, sync status, progress and last error. The protected internal Mark and Update
 * methods move the object between sync states and raise SyncStatusUpdated, plus SyncCompleted or
 * PullCompleted when a push or pull finishes. The CloudId setter raises PropertyChanged for itself
 * and for the two flags computed from it, so bound views refresh all three at once.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GalriVio.Client.LocalDatabaseLibrary.Interfaces;

namespace GalriVio.Client.UserDataLibrary.Models;

public partial class CloudSyncableObject : IDbEntityObject, INotifyPropertyChanged
{
    private string? _cloudId;

    public event EventHandler? SyncStatusUpdated;
    public event EventHandler? SyncCompleted;
    public event EventHandler? PullCompleted;

    /// <summary>
    /// Both flags are computed from CloudId, so exactly one of them is true at any moment.
    /// </summary>
    public bool IsCloudObjectExist => !string.IsNullOrEmpty(CloudId);

    public bool IsPreparingToUse => string.IsNullOrEmpty(CloudId);

    public string? CloudId
    {
        get => _cloudId;
        set
        {
            // Assigning the same value returns early, so no change notifications are raised for
            // it.
            if (_cloudId == value)
                return;

            _cloudId = value;

            OnPropertyChanged(nameof(CloudId));
            // Both computed flags change together with CloudId, so each needs its own
            // notification.
            OnPropertyChanged(nameof(IsPreparingToUse));
            OnPropertyChanged(nameof(IsCloudObjectExist));
        }
    }

    public int LocalId { get; set; }
    public DateTime UpdatedTime { get; set; } = DateTime.MinValue;
    public DateTime GeneratedTime { get; set; }
    public DateTime CloudSyncedTime { get; set; } = DateTime.MinValue;
    public bool Deleted { get; set; }
    public double CloudSyncronizationProgress { get; set; }
    public string? Error { get; set; }
    public SyncStatus CurrentSyncStatus { get; set; }

    /// <summary>
    /// A Synced status ignores the progress argument and sets progress to 1; for example, (Synced,
    /// 0.3) still ends at 1. SyncCompleted then fires before SyncStatusUpdated.
    /// </summary>
    protected internal void UpdateCloudSyncStatus(SyncStatus fileSyncStatus, double progress = 0)
    {
        CurrentSyncStatus = fileSyncStatus;
        if (fileSyncStatus == SyncStatus.Synced)
        {
            CloudSyncronizationProgress = 1;
            SyncCompleted?.Invoke(this, EventArgs.Empty);
        }
        else
        {
            CloudSyncronizationProgress = progress;
        }

        SyncStatusUpdated?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Progress drops back to 0, and the message stays in Error until code outside this method
    /// overwrites it.
    /// </summary>
    public void SetErrorCloudSyncStatus(string message)
    {
        CurrentSyncStatus = SyncStatus.SyncFailed;
        CloudSyncronizationProgress = 0;
        Error = message;

        SyncStatusUpdated?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A pull leaves CloudId unchanged. SyncStatusUpdated fires before PullCompleted.
    /// </summary>
    protected internal void MarkAsPulled()
    {
        CurrentSyncStatus = SyncStatus.Synced;
        CloudSyncronizationProgress = 1;
        CloudSyncedTime = DateTime.UtcNow;

        SyncStatusUpdated?.Invoke(this, EventArgs.Empty);
        PullCompleted?.Invoke(this, EventArgs.Empty);
    }

    protected internal void MarkAsSynced(string cloudId)
    {
        // Assigning through the property rather than the field raises the three PropertyChanged
        // notifications.
        CloudId = cloudId;
        CurrentSyncStatus = SyncStatus.Synced;
        CloudSyncronizationProgress = 1;
        CloudSyncedTime = DateTime.UtcNow;

        SyncStatusUpdated?.Invoke(this, EventArgs.Empty);
        SyncCompleted?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// UpdatedTime is refreshed on every call, but SyncStatusUpdated fires only when the status
    /// first enters LocalChanged, so repeated edits raise a single event.
    /// </summary>
    protected internal void MarkAsLocalChanged()
    {
        var should = false;
        if (CurrentSyncStatus != SyncStatus.LocalChanged) should = true;
        CurrentSyncStatus = SyncStatus.LocalChanged;

        UpdatedTime = DateTime.UtcNow;
        if (should)
            SyncStatusUpdated?.Invoke(this, EventArgs.Empty);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
