/*
 * Contract for sharing one session result. It raises events in stages: start, preview, result,
 * cloud availability and completion. It exposes the event gallery, process results, the remaining
 * paid prints and the print layout. It also offers completion, retaking with the same captures,
 * and saving a drawing over an image or a video result as PNG bytes.
 */
using GalriVio.Client.SessionManagementLibrary.Data.Models;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SettingsLibrary.Models;
using System.Collections.ObjectModel;

namespace GalriVio.Client.SessionManagementLibrary.Data.Interfaces;

public interface ISharingSession
{
    SessionResultEntity CurrentResult { get; }

    SessionResultEntity Reload(int localId);

    event EventHandler<SessionResultEntity> SessionStarted;
    event EventHandler<SessionResultEntity> PreviewReady;
    event EventHandler<SessionResultEntity> ResultReady;
    event EventHandler<SessionResultEntity> CloudReady;
    event EventHandler<SessionResultEntity> Completed;

    IReadOnlyList<SharingGalleryItem> EventGallery { get; }

    ObservableCollection<ProcessResult> ProcessResults { get; }

    long RemainingPaidPrints { get; }

    SharingPrintLayout PrintLayout { get; }

    Task<bool> CompleteAsync();

    /// <summary>
    /// The default implementation ignores timedOut and calls the parameterless overload.
    /// Implementers override it when a timeout must be handled differently.
    /// </summary>
    Task<bool> CompleteAsync(bool timedOut) => CompleteAsync();

    bool CanRetakeWithSameCaptures { get; }

    void RetakeWithSameCaptures();

    bool CanSaveDrawing { get; }

    Task<int> SaveDrawnResultAsync(byte[] pngBytes, int replaceImageLocalId = 0);

    Task<int> SaveDrawnVideoResultAsync(byte[] strokesPngBytes, int targetVideoLocalId, int replaceResultLocalId = 0);
}
