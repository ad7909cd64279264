/*
 * Contract for a gallery of session results shown as observable view models. It exposes import
 * progress counts and status and completion events. It offers refresh, reset and promotion of
 * pending imports, plus opening one session, hiding several by local id, and closing.
 */
using GalriVio.Client.SessionManagementLibrary.Models.ViewModels;
using System.Collections.ObjectModel;

namespace GalriVio.Client.SessionManagementLibrary.Data.Interfaces;

public interface ISharingGallery
{
    ObservableCollection<SessionResultViewModel> Items { get; }

    int ImportingCount { get; }
    int TotalCount { get; }
    bool IsImporting { get; }

    event EventHandler? StatusChanged;
    event EventHandler? SessionCompleted;

    void Refresh();
    void Reset();
    void PromotePendingImports();

    Task OpenAsync(int sessionLocalId);

    void Hide(IReadOnlyCollection<int> sessionLocalIds);

    void Close(bool timedOut);
}
