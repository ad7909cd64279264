/*
 * Controls a background cloud sync service (run, force, pause, resume, stop) and exposes its
 * status.
 */
namespace GalriVio.Client.UserDataLibrary.Interfaces;

public interface ICloudSyncService
{
    SyncServiceStatus ServiceStatus { get; }

    void RunSync();

    void ForceSyncNow();

    void PauseSync();

    void ResumeSync();

    void StopSync();
}
