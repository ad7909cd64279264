/*
 * Holds the most recently created capture session for the remote control and raises Changed on
 * creation, on a cloud sync of that same session, and on EndSession. The cloud id is read from the
 * held entity on every access, so a sync that fills CloudId shows up on the read that follows its
 * Changed event.
 */
using GalriVio.Client.RemoteControlLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Services;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;

/// <summary>
/// Uzaktan kumandanın okuyacağı aktif çekim oturumu (<see cref="SessionResultEntity"/>).
/// </summary>
public sealed class RemoteSessionInfo : IRemoteSessionInfo, IDisposable
{
    private readonly SessionManagerService _sessions;
    private SessionResultEntity? _active;

    public RemoteSessionInfo(SessionManagerService sessions)
    {
        _sessions = sessions;
        _sessions.SessionCreated += OnSessionCreated;
        _sessions.SessionSyncedToCloud += OnSessionSynced;
    }

    /// <summary>
    /// A missing or empty cloud id is reported as null, which is what readers see before the first
    /// sync.
    /// </summary>
    public string? CurrentSessionCloudId => string.IsNullOrEmpty(_active?.CloudId) ? null : _active.CloudId;

    public event EventHandler? Changed;

    /// <summary>
    /// Aktif oturumu bırakır ve değişikliği bildirir.
    /// </summary>
    public void EndSession()
    {
        // With no active session nothing is raised, so repeated EndSession calls notify only once.
        if (_active is null)
        {
            return;
        }
        _active = null;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private void OnSessionCreated(object? sender, SessionResultEntity session)
    {
        _active = session;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private void OnSessionSynced(object? sender, SessionResultEntity session)
    {
        // The session is matched by reference or by LocalId, since a sync may deliver a different
        // instance of the same session; syncs of other sessions are ignored.
        if (_active is not null && (ReferenceEquals(session, _active) || session?.LocalId == _active.LocalId))
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public void Dispose()
    {
        // Only the event handlers are detached; the held session is not cleared.
        _sessions.SessionCreated -= OnSessionCreated;
        _sessions.SessionSyncedToCloud -= OnSessionSynced;
    }
}
