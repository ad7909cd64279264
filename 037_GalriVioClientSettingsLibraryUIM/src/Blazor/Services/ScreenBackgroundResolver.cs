using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using System.Security.Cryptography;
using System.Text;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

/// <summary>
/// Resolves the admin-configured screen background (image/video) for the content host:
/// the screen's own setting overrides the global <c>UIDefaultBackground</c>; when the screen's
/// own one is off it inherits the global; when the global is explicitly off, no background is
/// served. When an enabled entry's file is missing locally, the sample is served.
/// </summary>
public static class ScreenBackgroundResolver
{
    /// <summary>
    /// Resolves what <paramref name="ownKey"/> should show. <paramref name="mediaServer"/> is
    /// optional: when it is null or registration yields no URL, the sample is served.
    /// </summary>
    public static ScreenBackground Resolve(ISettingsService settings, FileTypeMauiMapper mapper, BlazorMediaHelperService mediaServer, string ownKey)
    {
        // Any exception from settings, file lookup or registration degrades to the sample instead
        // of failing the screen.
        try
        {
            if (settings == null)
            {
                return ScreenBackground.Sample;
            }

            // An explicit "none" wins over the sample and everything below.
            var (entry, noBackground) = ResolveEntry(settings, ownKey);
            if (noBackground)
            {
                return ScreenBackground.None;
            }

            // An inherited entry is resolved exactly like a screen's own, file included.
            // Only a selection with no entry falls through to the sample.
            if (entry == null)
            {
                return ScreenBackground.Sample;
            }

            // A null mapper, or no processor for the entry's type, yields no file and so the
            // sample.
            FileLocalEntity file = mapper?.GetFileProcessorService(entry.Type)?.GetFile(entry.LocalId);
            if (file == null || string.IsNullOrEmpty(file.LocalPath)
                || !FileManagementLibrary.Helpers.FileHelper.Exists(file.LocalPath))
            {
                return ScreenBackground.Sample;
            }

            bool isVideo = entry.Type == FileType.Video;
            // The type-based MIME is used only when the file record carries none, so a video
            // without one registers as video/mp4.
            string mimeType = file.MimeType ?? (isVideo ? "video/mp4" : "image/jpeg");

            // Register the local file into the host web server and return its url.
            string registeredUrl = mediaServer?.RegisterFile(RegisterKeyFor(file.LocalPath), file.LocalPath, mimeType);
            // A null mediaServer also lands here, because the null-conditional call yields null.
            if (string.IsNullOrEmpty(registeredUrl))
            {
                return ScreenBackground.Sample;
            }

            return new ScreenBackground(registeredUrl, isVideo, file.LocalPath, mimeType);
        }
        catch
        {
            return ScreenBackground.Sample;
        }
    }

    /// <summary>
    /// The cascade decision behind <see cref="Resolve"/>. Returns the entry to show
    /// (null = none selected) and a flag for an explicit none.
    /// </summary>
    public static (FileSettingEntry entry, bool noBackground) ResolveEntry(ISettingsService settings, string ownKey)
    {
        var own = settings.GetValue<FileSettingEntry>(ownKey);
        if (own != null && own.IsToggled)
        {
            // A toggled-on own entry with a negative LocalId stops the cascade: it does not
            // inherit the global and resolves to the sample.
            return (own.LocalId >= 0 ? own : null, false);
        }

        // Own not toggled on: inherit the global entry.
        if (ownKey != "UIDefaultBackground")
        {
            // Reached only when the screen's own entry is absent or toggled off. A stored global
            // that is toggled off means none for every such screen.
            var inherited = settings.GetValue<FileSettingEntry>("UIDefaultBackground");
            if (inherited != null && !inherited.IsToggled)
            {
                return (null, true);
            }

            // A global that is unset or has no selected file leaves the screen on the sample.
            if (inherited == null || inherited.LocalId < 0)
            {
                return (null, false);
            }

            return (inherited, false);
        }

        // The global entry itself: unset serves the sample, toggled off serves none.
        if (own == null || own.IsToggled)
        {
            // Own toggled-on entries returned above, so this only catches an unset global, which
            // serves the sample.
            return (null, false);
        }

        // The global is stored but toggled off, which is an explicit none.
        return (null, true);
    }

    /// <summary>
    /// The stable per-file handler key, derived from the path: same file = same URL key
    /// across screens and restarts until the local path itself changes.
    /// </summary>
    public static string RegisterKeyFor(string localPath)
    {
        // A null path is hashed as empty. Only the first 8 of the 16 MD5 bytes are used, so the
        // key is "bg_" plus 16 lowercase hex characters.
        byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(localPath ?? ""));
        return "bg_" + Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
    }
}
