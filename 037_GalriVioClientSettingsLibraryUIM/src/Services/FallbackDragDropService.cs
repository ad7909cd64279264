/*
 * Implements the drag-and-drop contract using only the text payload of a drop. Any drag is
 * accepted. On drop, the text is cleaned and kept as the single result only if a file exists at
 * that path. Any failure yields an empty list instead of an exception.
 */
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
    /// Fallback drag & drop implementasyonu - text fallback
    /// Apple platforms
    /// </summary>
    public class FallbackDragDropService : IDragDropService
    {
        public bool CanAcceptDrop(DragEventArgs dragEventArgs)
        {
            // Accepting everything lets every drop reach ExtractFilePathsAsync, which does the
            // real filtering; a drop without usable text just produces an empty list.
            return true; // Accept any type for fallback deneyebilmesi
        }

        public async Task<List<string>> ExtractFilePathsAsync(DropEventArgs dropEventArgs)
        {
            var filePaths = new List<string>();

            try
            {
                // Try text fallback
                var textData = await dropEventArgs.Data.GetTextAsync();
                if (!string.IsNullOrEmpty(textData))
                {
                    var cleanPath = CleanFilePath(textData);

                    if (FileHelper.Exists(cleanPath))
                    {
                        filePaths.Add(cleanPath);
                    }
                }
            }
            catch
            {
                // Ignore exceptions/errors
            }

            return filePaths;
        }

        /// <summary>
        /// Extensions carry no leading dot, and Document or Pdf fall to the empty default on this
        /// service.
        /// </summary>
        public string[] GetSupportedExtensions(FileType fileType) => fileType switch
        {
            FileType.Image => new[] { "jpg", "jpeg", "png", "gif", "bmp" },
            FileType.Video => new[] { "mp4", "avi", "mov" },
            FileType.Audio => new[] { "mp3", "wav", "m4a", "aac" },
            _ => Array.Empty<string>()
        };

        private string CleanFilePath(string rawPath)
        {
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
