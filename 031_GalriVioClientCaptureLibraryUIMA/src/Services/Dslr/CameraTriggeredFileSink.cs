/*
 * Writes the bytes of a camera-triggered frame under the file-save service's storage root, in
 * "Captured" or its "Unrequested" subfolder, and returns the written path, or null on any failure.
 * Frames the app did not request also produce one telemetry event after they are saved. Errors are
 * written to Trace and never thrown to the caller.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services.Dslr;

internal static class CameraTriggeredFileSink
{
    /// <summary>
    /// Subfolder under Captured for frames that arrive with unrequested set.
    /// </summary>
    private const string UnrequestedFolderName = "Unrequested";

    public static async Task<string?> SaveAsync(byte[] data, string? fileName, string? cameraModel, bool unrequested)
    {
        try
        {
            var fileSaveService = ServiceHelper.GetService<IFileSaveService>();
            // Without the save service there is no storage root, so the frame is dropped and null
            // tells the caller nothing was written.
            if (fileSaveService == null)
            {
                Trace.WriteLine($"[CAMTRIG] mobil gövde karesi kaydedilemedi ({fileName}): IFileSaveService yok");
                return null;
            }

            var captured = unrequested
                ? Path.Combine(fileSaveService.FileStoragePath, "Captured", UnrequestedFolderName)
                : Path.Combine(fileSaveService.FileStoragePath, "Captured");
            // The folder is created at the path FileHelper.ResolvePath returns, while the file
            // path below is built from the unresolved form and handed to FileHelper.
            Directory.CreateDirectory(FileHelper.ResolvePath(captured));
            // Path.GetFileName drops any directory part of the camera's name, and a null fileName
            // leaves the name ending in "_"; the result looks like
            // 2000_01_31_14_05_09_123456_IMG_0001.JPG.
            var path = Path.Combine(captured, DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_ffffff") + "_" + Path.GetFileName(fileName));
            await FileHelper.WriteAllBytesAsync(path, data).ConfigureAwait(false);
            Trace.WriteLine($"[CAMTRIG] mobil gövde karesi kaydedildi: {path} ({data.Length} B)");

            if (!unrequested)
                return path;

            // A telemetry failure is swallowed so the saved path is still returned.
            try
            {
                var telemetry = ServiceHelper.GetService<IAppTelemetry>();
                telemetry?.Log("camera_unrequested_transfer",
                    ("camera_model", cameraModel),
                    ("media", "photo"),
                    ("action", "downloaded"));
            }
            catch { }

            return path;
        }
        catch (Exception ex)
        {
            // Any exception from creating the folder or writing the file ends here, and the caller
            // gets null.
            Trace.WriteLine($"[CAMTRIG] mobil gövde karesi kaydedilemedi ({fileName}): {ex.GetType().Name}: {ex.Message}");
            return null;
        }
    }
}
