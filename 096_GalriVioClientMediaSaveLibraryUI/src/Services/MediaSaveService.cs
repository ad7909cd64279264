/*
 * Copies local files to places the user chooses and reports each outcome as a result record
 * instead of throwing. The two single-file methods check the path, pick a display name and pass
 * the work to SaveWithDialogAsync. That method streams the file into the injected save service on
 * the main thread. SaveManyAsync asks for a folder once on the main thread, then copies each file
 * into it under a name that does not collide with an existing file. Failures in the batch are
 * collected per source path, and the loop goes on to the next file.
 */
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Models;
using Microsoft.Maui.ApplicationModel;

namespace GalriVio.Client.MediaSaveLibrary.UI.MAUI.Services;

public class MediaSaveService
{
    private readonly IFileSaveService _fileSaveService;
    private readonly CommunityToolkit.Maui.Storage.IFolderPicker _folderPicker;

    public MediaSaveService(IFileSaveService fileSaveService, CommunityToolkit.Maui.Storage.IFolderPicker folderPicker)
    {
        _fileSaveService = fileSaveService;
        _folderPicker = folderPicker;
    }

    private static void Log(string message) => System.Diagnostics.Trace.WriteLine("[MEDIASAVE] " + message);

    /// <summary>Tek dosyayi kaydetme diyalogu (IFileSaveService) ile kaydeder.</summary>
    public async Task<MediaSaveResult> SaveToGalleryAsync(string localPath, string? fileName = null, CancellationToken ct = default)
    {
        // A blank or missing path fails at once, so no dialog is shown.
        if (string.IsNullOrWhiteSpace(localPath) || !FileHelper.Exists(localPath))
            return new MediaSaveResult(false, "File not found.");

        // For example, with "/data/x/photo.jpg" and no fileName, the name becomes "photo.jpg".
        var name = string.IsNullOrWhiteSpace(fileName) ? Path.GetFileName(localPath) : fileName!;

        try
        {
            return await SaveWithDialogAsync(localPath, name, ct);
        }
        catch (OperationCanceledException)
        {
            // Cancellation returns Cancelled set and no error message, so callers can tell it
            // apart from a failure.
            return new MediaSaveResult(false, Cancelled: true);
        }
        catch (Exception ex)
        {
            Log($"FAIL file={name} {ex.GetType().Name}: {ex.Message}");
            return new MediaSaveResult(false, ex.Message);
        }
    }

    /// <summary>Tek dosyayi kaydetme diyalogu ile kullanicinin sectigi yola kaydeder.</summary>
    public async Task<MediaSaveResult> SaveFileAsync(string localPath, string? fileName = null, CancellationToken ct = default)
    {
        // The checks and flow match SaveToGalleryAsync, and both end in SaveWithDialogAsync.
        if (string.IsNullOrWhiteSpace(localPath) || !FileHelper.Exists(localPath))
            return new MediaSaveResult(false, "File not found.");

        var name = string.IsNullOrWhiteSpace(fileName) ? Path.GetFileName(localPath) : fileName!;

        try
        {
            return await SaveWithDialogAsync(localPath, name, ct);
        }
        catch (OperationCanceledException)
        {
            return new MediaSaveResult(false, Cancelled: true);
        }
        catch (Exception ex)
        {
            Log($"FAIL file={name} {ex.GetType().Name}: {ex.Message}");
            return new MediaSaveResult(false, ex.Message);
        }
    }

    /// <summary>
    /// The source stream is disposed as soon as the awaited save returns, so the save service must
    /// finish reading before its task completes.
    /// </summary>
    private async Task<MediaSaveResult> SaveWithDialogAsync(string localPath, string name, CancellationToken ct)
    {
        FileSaveResult saveResult;
        using (var stream = FileHelper.OpenRead(localPath))
        {
            saveResult = await MainThread.InvokeOnMainThreadAsync(() =>
                _fileSaveService.SaveAsync(name, stream, ct));
        }

        // Cancellation reported inside the result, not thrown, is also mapped to Cancelled.
        if (saveResult.Exception is OperationCanceledException)
            return new MediaSaveResult(false, Cancelled: true);

        // A result with no exception but an empty FilePath still counts as a failure, with the
        // message "Save failed.".
        if (saveResult.Exception is not null || string.IsNullOrEmpty(saveResult.FilePath))
        {
            Log($"save dialog FAIL file={name} {saveResult.Exception?.GetType().Name}: {saveResult.Exception?.Message}");
            return new MediaSaveResult(false, saveResult.Exception?.Message ?? "Save failed.");
        }

        Log($"save dialog OK file={name} -> {saveResult.FilePath}");
        return new MediaSaveResult(true, SavedLocation: saveResult.FilePath);
    }

    /// <summary>
    /// Saves files to a folder picked by the user.
    /// </summary>
    /// <param name="localPaths">Source paths to copy.</param>
    /// <param name="ct">Cancellation.</param>
    /// <returns>Save outcome with per-file failures.</returns>
    public async Task<MediaSaveManyResult> SaveManyAsync(IReadOnlyList<string> localPaths, CancellationToken ct = default)
    {
        var failed = new Dictionary<string, string>();
        int saved = 0;

        // A null or empty list returns zero saved and shows no picker.
        if (localPaths is null || localPaths.Count == 0)
            return new MediaSaveManyResult(0, failed);

        try
        {
            var pick = await MainThread.InvokeOnMainThreadAsync(() => _folderPicker.PickAsync(ct));

            if (pick.Exception is OperationCanceledException)
                return new MediaSaveManyResult(0, failed, Cancelled: true);

            // Without a folder, every input path gets the same failure message, and duplicate
            // paths end up as one dictionary key.
            if (pick.Exception is not null || pick.Folder == null)
            {
                Log("folder pick FAIL " + pick.Exception?.GetType().Name + ": " + pick.Exception?.Message);
                foreach (var p in localPaths) failed[p] = pick.Exception?.Message ?? "No folder selected.";
                return new MediaSaveManyResult(0, failed);
            }

            var folder = pick.Folder.Path;
            foreach (var path in localPaths)
            {
                // Cancellation is checked before each file, and the outer catch turns it into a
                // Cancelled result that keeps the count saved so far.
                ct.ThrowIfCancellationRequested();
                try
                {
                    if (!FileHelper.Exists(path))
                    {
                        failed[path] = "File not found.";
                        continue;
                    }

                    var fileName = Path.GetFileName(path);
                    // The destination name comes from the source file name only, so two sources
                    // with the same name in different directories get numbered names rather than
                    // overwriting each other.
                    var dest = UniqueDestination(folder, fileName);

                    using (var src = FileHelper.OpenRead(path))
                    using (var dst = FileHelper.Create(dest))
                    {
                        await src.CopyToAsync(dst, ct);
                    }

                    saved++;
                }
                catch (OperationCanceledException)
                {
                    // Rethrowing lets cancellation skip the per-file catch below and reach the
                    // outer handler.
                    throw;
                }
                catch (Exception ex)
                {
                    // A failed file is recorded and the loop goes on with the next one.
                    failed[path] = ex.Message;
                }
            }
        }
        catch (OperationCanceledException)
        {
            return new MediaSaveManyResult(saved, failed, Cancelled: true);
        }
        catch (Exception ex)
        {
            Log("save many FAIL " + ex.GetType().Name + ": " + ex.Message);
            // Every path that has no recorded failure yet gets this message; the saved count is
            // left as it was.
            foreach (var p in localPaths) if (!failed.ContainsKey(p)) failed[p] = ex.Message;
        }

        Log($"save many saved={saved} failed={failed.Count}");
        return new MediaSaveManyResult(saved, failed);
    }

    /// <summary>
    /// Adds " (n)" before the extension until no file exists there. For example, if "clip.mp4" and
    /// "clip (1).mp4" both exist, the result is "clip (2).mp4".
    /// </summary>
    private static string UniqueDestination(string folder, string fileName)
    {
        var dest = Path.Combine(folder, fileName);
        var nameNoExt = Path.GetFileNameWithoutExtension(fileName);
        var ext = Path.GetExtension(fileName);
        int i = 1;
        while (FileHelper.Exists(dest))
        {
            dest = Path.Combine(folder, $"{nameNoExt} ({i}){ext}");
            i++;
        }
        return dest;
    }

    /// <summary>
    /// The extension is lowercased first, so "Photo.JPG" maps to "image/jpeg"; any extension not
    /// listed, or no extension at all, returns null.
    /// </summary>
    private static string? MimeOf(string fileName)
    {
        var ext = Path.GetExtension(fileName).ToLowerInvariant();
        return ext switch
        {
            ".jpg" or ".jpeg" => "image/jpeg",
            ".png" => "image/png",
            ".gif" => "image/gif",
            ".webp" => "image/webp",
            ".heic" => "image/heic",
            ".mp4" => "video/mp4",
            ".m4v" => "video/x-m4v",
            ".mov" => "video/quicktime",
            _ => null
        };
    }
}
