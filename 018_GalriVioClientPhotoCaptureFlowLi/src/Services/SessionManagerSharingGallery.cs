/*
 * Adapts SessionManagerService to ISharingGallery. Gallery items and counters are read straight
 * through from the session manager, and commands forward to its methods. The constructor re-raises
 * session completion and counter property changes as this gallery's own SessionCompleted and
 * StatusChanged events, with this object as sender. Close decides whether the capture flow
 * continues or returns home.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Models.ViewModels;
using GalriVio.Client.SessionManagementLibrary.Services;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;

public sealed class SessionManagerSharingGallery : ISharingGallery
{
    private readonly SessionManagerService _session;
    private readonly ICaptureFlowNavigator _navigator;
    private readonly ICaptureFlowPolicy _policy;

    public SessionManagerSharingGallery(
        SessionManagerService session,
        ICaptureFlowNavigator navigator,
        ICaptureFlowPolicy policy)
    {
        _session = session;
        _navigator = navigator;
        _policy = policy;

        _session.SessionCompleted += (_, _) => SessionCompleted?.Invoke(this, EventArgs.Empty);
        _session.PropertyChanged += OnCounterChanged;
    }

    /// <summary>
    /// The session manager's own collection instance is returned, so observers see its changes
    /// directly.
    /// </summary>
    public ObservableCollection<SessionResultViewModel> Items => _session.SessionResultsGalleryOfEvent;

    public int ImportingCount => _session.ImportingSessionCount;

    public int TotalCount => _session.TotalSessionCountForGallery;

    public bool IsImporting => _session.IsImportingSessions;

    public event EventHandler StatusChanged;

    public event EventHandler SessionCompleted;

    public void Refresh() => _session.RequestUpdateGalleryList();

    /// <summary>
    /// Clears the session manager's shared collection, so every holder of Items sees it empty, not
    /// just this gallery.
    /// </summary>
    public void Reset() => _session.SessionResultsGalleryOfEvent.Clear();

    /// <summary>
    /// Fire-and-forget: the task is discarded, so the method returns before promotion finishes and
    /// its exceptions are not observed here.
    /// </summary>
    public void PromotePendingImports() => _ = _session.PromotePendingSessionMediaAsync();

    public Task OpenAsync(int sessionLocalId) => _session.ChangeCurrentSessionToOldSessionByLocalId(sessionLocalId);

    public void Hide(IReadOnlyCollection<int> sessionLocalIds)
    {
        // A null or empty set does nothing; one id goes through the single-session call and larger
        // sets through the batch call.
        if (sessionLocalIds == null || sessionLocalIds.Count == 0)
        {
            return;
        }

        if (sessionLocalIds.Count == 1)
        {
            _session.HideSessionOnDevice(sessionLocalIds.First());
        }
        else
        {
            _session.HideSessionsOnDevice(sessionLocalIds);
        }
    }

    public void Close(bool timedOut)
    {
        // The flow is re-evaluated only for a user close, not a timeout, in kiosk station mode
        // with a current result; every other case goes home.
        if (!timedOut
            && _policy.IsKioskStationMode
            && _session.CurrentResult != null)
        {
            _navigator.Evaluate();
        }
        else
        {
            _navigator.NavigateToHome();
        }
    }

    private void OnCounterChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only the two counter properties raise StatusChanged; a change reported only for
        // IsImportingSessions does not.
        if (e.PropertyName == nameof(SessionManagerService.ImportingSessionCount)
            || e.PropertyName == nameof(SessionManagerService.TotalSessionCountForGallery))
        {
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
