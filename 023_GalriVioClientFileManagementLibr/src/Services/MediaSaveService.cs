/*
 * Provides gallery and file save calls that forward to delegates held in static fields, or
 * otherwise report that the save package is missing. Each public method checks its own handler
 * first. A non-null handler's task is returned as is, so its result, cancellation and exceptions
 * reach the caller unchanged. With no handler, the method writes a Trace line naming the operation
 * and returns an already completed failed result without touching the file.
 */
using System.Diagnostics;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Models;
using CommunityToolkit.Maui.Storage;

namespace GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;

/// <summary>
/// DEPRECATED — yerine SDK'daki (<c>GalriVio.Client.MediaSaveLibrary.UI.MAUI</c>, <c>AddMediaSave()</c>)
/// <c>MediaSaveService</c> kullanılır.
/// Handler'lar (<see cref="SaveToGalleryHandler"/> …) atanmışsa onlara devredilir;
/// yoksa Trace uyarısı + 'kaydedilmedi' sonucu döner.
/// </summary>
[Obsolete("GalriVio.Client.MediaSaveLibrary.UI.MAUI paketindeki MediaSaveService'i kullanın (builder.Services.AddMediaSave()).")]
public class MediaSaveService
{
    private const string NotInstalled =
        "Gallery save package not installed (GalriVio.Client.MediaSaveLibrary.UI.MAUI, AddMediaSave()).";

    public MediaSaveService(IFileSaveService fileSaveService, IFolderPicker folderPicker)
    {
    }

    private static void Missing(string op)
    {
        Trace.WriteLine($"[MEDIASAVE] {op}: MediaSaveLibrary.UI.MAUI kayıtlı değil (AddMediaSave) → kaydedilmedi");
    }

    /// <summary>
    /// Static, so one assignment is seen by every instance and every later call; each handler may
    /// be null independently of the others.
    /// </summary>
    internal static Func<string, string?, CancellationToken, Task<MediaSaveResult>>? SaveToGalleryHandler;
    internal static Func<string, string?, CancellationToken, Task<MediaSaveResult>>? SaveFileHandler;
    internal static Func<IReadOnlyList<string>, CancellationToken, Task<MediaSaveManyResult>>? SaveManyHandler;

    public Task<MediaSaveResult> SaveToGalleryAsync(string localPath, string? fileName = null,
        CancellationToken ct = default)
    {
        if (SaveToGalleryHandler is not null)
        {
            return SaveToGalleryHandler(localPath, fileName, ct);
        }

        Missing(nameof(SaveToGalleryAsync));
        // Cancelled stays false, so callers read this as a failed save rather than a user cancel.
        return Task.FromResult(new MediaSaveResult(false, NotInstalled));
    }

    public Task<MediaSaveResult> SaveFileAsync(string localPath, string? fileName = null,
        CancellationToken ct = default)
    {
        if (SaveFileHandler is not null)
        {
            return SaveFileHandler(localPath, fileName, ct);
        }

        Missing(nameof(SaveFileAsync));
        return Task.FromResult(new MediaSaveResult(false, NotInstalled));
    }

    public Task<MediaSaveManyResult> SaveManyAsync(IReadOnlyList<string> localPaths,
        CancellationToken ct = default)
    {
        if (SaveManyHandler is not null)
        {
            return SaveManyHandler(localPaths, ct);
        }

        Missing(nameof(SaveManyAsync));
        // A null list gives an empty Failed map; otherwise each path maps to the same message, so
        // two paths give Saved 0 and two Failed entries. Duplicate paths make ToDictionary throw.
        var failed = (localPaths ?? Array.Empty<string>())
            .ToDictionary(p => p, _ => NotInstalled);
        return Task.FromResult(new MediaSaveManyResult(0, failed));
    }
}
