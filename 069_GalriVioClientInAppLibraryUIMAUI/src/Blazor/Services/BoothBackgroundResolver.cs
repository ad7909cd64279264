/*
 * Adapts shared screen-background resolution for booth screens. Every member forwards its
 * arguments unchanged to ScreenBackgroundResolver, and Resolve repacks the result as a
 * BoothBackground.
 */
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;

public static class BoothBackgroundResolver
{
    public static BoothBackground Resolve(
        ISettingsService settings,
        FileTypeMauiMapper mapper,
        BlazorMediaHelperService mediaServer,
        string ownKey)
    {
        var bg = ScreenBackgroundResolver.Resolve(settings, mapper, mediaServer, ownKey);
        // Copies source, video flag, local path and MIME type one to one into the booth record.
        return new BoothBackground(bg.Src, bg.IsVideo, bg.LocalPath, bg.Mime);
    }

    public static (FileSettingEntry Entry, bool Use) ResolveEntry(ISettingsService settings, string ownKey)
        => ScreenBackgroundResolver.ResolveEntry(settings, ownKey);

    public static string RegisterKeyFor(string localPath)
        => ScreenBackgroundResolver.RegisterKeyFor(localPath);
}
