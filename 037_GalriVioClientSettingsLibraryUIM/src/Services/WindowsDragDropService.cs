using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Interfaces;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Windows-specific drag & drop service implementation
    /// Windows use PlatformArgs.DragEventArgs.DataView for receive
    /// </summary>
    public class WindowsDragDropService : IDragDropService
    {
        public bool CanAcceptDrop(DragEventArgs dragEventArgs)
        {
            try
            {
                var dataView = dragEventArgs.PlatformArgs?.DragEventArgs?.DataView;
                // The null-conditional chain yields null when any link is missing, and == true
                // turns that into a refusal.
                return dataView?.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.StorageItems) == true ||
                       dataView?.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.Text) == true;
            }
            catch
            {
                return false;
            }
        }

        public async Task<List<string>> ExtractFilePathsAsync(DropEventArgs dropEventArgs)
        {
            var filePaths = new List<string>();

            try
            {
                var dataView = dropEventArgs.PlatformArgs?.DragEventArgs?.DataView;
                // No native data view means nothing to read, so an empty list is returned.
                if (dataView == null) return filePaths;

                // StorageItems (preferred)
                if (dataView.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.StorageItems))
                {
                    var storageItems = await dataView.GetStorageItemsAsync();

                    // OfType keeps only files, so dropped folders are skipped silently.
                    foreach (var file in storageItems.OfType<Windows.Storage.StorageFile>())
                    {
                        filePaths.Add(file.Path);
                    }
                }
                // Text fallback
                else if (dataView.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.Text))
                {
                    var textData = await dataView.GetTextAsync();
                    if (!string.IsNullOrEmpty(textData))
                    {
                        var cleanPath = CleanFilePath(textData);
                        if (FileHelper.Exists(cleanPath))
                        {
                            filePaths.Add(cleanPath);
                        }
                    }
                }
            }
            catch
            {
                // Ignore exceptions/errors
            }
            // A failure inside the loop leaves the paths added before it in the result.
            return filePaths;
        }

        /// <summary>
        /// Unlike the fallback service, this one also lists Document and Pdf extensions; all are
        /// without a leading dot.
        /// </summary>
        public string[] GetSupportedExtensions(FileType fileType) => fileType switch
        {
            FileType.Image => new[] { "jpg", "jpeg", "png", "gif", "bmp", "webp", "tiff" },
            FileType.Video => new[] { "mp4", "avi", "wmv", "mov", "mkv", "webm" },
            FileType.Audio => new[] { "mp3", "wav", "m4a", "wma", "aac", "flac" },
            FileType.Document => new[] { "doc", "docx", "txt", "rtf" },
            FileType.Pdf => new[] { "pdf" },
            _ => Array.Empty<string>()
        };

        private string CleanFilePath(string rawPath)
        {
            // Null or empty text is returned unchanged.
            if (string.IsNullOrEmpty(rawPath)) return rawPath;

            var cleaned = rawPath.Trim();
            if (cleaned.StartsWith("file://"))
            {
                cleaned = cleaned[7..];
            }

            return Uri.UnescapeDataString(cleaned);
        }
    }
}
