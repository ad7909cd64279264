/*
 * Builds the theme sent to a remote-control screen from settings: palette colors, title styling,
 * the screen's background media with its opacity, and the shared logo. BuildTheme reads settings
 * fresh on each call and the provider keeps no theme state of its own. At construction it
 * subscribes to every settings change and raises ThemeChanged when a key looks theme-related, so
 * listeners can call BuildTheme again; Dispose removes that subscription.
 */
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Helpers;
using GalriVio.Client.RemoteControlLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.RemoteControlLibrary.Core.Models;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;

public sealed class RemoteThemeProvider : IRemoteThemeProvider, IDisposable
{
    /// <summary>
    /// Used when neither the per-screen nor the shared opacity setting holds a value; after
    /// division by 100 it becomes 0.2 in the theme.
    /// </summary>
    private const int DefaultOpacityPercent = 20;

    private readonly ISettingsService _settings;

    public RemoteThemeProvider(ISettingsService settings)
    {
        _settings = settings;
        _settings.AnyValueChanged += OnSettingChanged;
    }

    public event EventHandler ThemeChanged;

    public RemoteTheme BuildTheme(string screenKey, string backgroundSettingKey, string opacitySettingKey)
    {
        BoothPalette palette = new BoothPalette(_settings);

        RemoteTheme theme = new RemoteTheme
        {
            BackgroundCss = palette.Bg,
            ButtonBackgroundCss = palette.ButtonBg,
            ButtonTextColor = palette.ButtonText,
            PrimaryColor = palette.Primary,
            SecondaryColor = palette.Secondary,
            TextColor = palette.TextPrimary,
            TitleCss = BoothTheme.TitleCss(_settings),
        };

        // A null or empty per-screen key falls back to the shared default background setting.
        string key = string.IsNullOrEmpty(backgroundSettingKey) ? "UIDefaultBackground" : backgroundSettingKey;
        var (background, isSample) = BoothBackgroundResolver.ResolveEntry(_settings, key);

        // Only a real, non-sample entry with a cloud id sets media fields; a resolved sample
        // leaves all background fields unset, and a null entry gets the built-in sample in the
        // next branch.
        if (!isSample && !string.IsNullOrEmpty(background?.CloudId))
        {
            theme.BackgroundMediaCloudId = background.CloudId;
            theme.BackgroundMediaType = background.Type == GalriVio.UserDataLibrary.Core.Enums.FileType.Video
                ? GalriVio.RemoteControlLibrary.Core.Enums.RemoteMediaType.Video
                : GalriVio.RemoteControlLibrary.Core.Enums.RemoteMediaType.Image;
            // The theme carries opacity as a fraction, so a setting of 75 is sent as 0.75.
            theme.BackgroundOpacity = ReadOpacity(opacitySettingKey) / 100D;
        }
        else if (!isSample && background == null)
        {
            // Empty background selection uses the same built-in sample as booth/gallery.
            theme.BackgroundIsSample = true;
            theme.BackgroundMediaType = GalriVio.RemoteControlLibrary.Core.Enums.RemoteMediaType.Image;
            theme.BackgroundOpacity = ReadOpacity(opacitySettingKey) / 100D;
        }

        // Logo is shared by all screens - one setting.
        GalriVio.UserDataLibrary.Core.Models.SettingsEntry.FileSettingEntry logo =
            TryGet<GalriVio.UserDataLibrary.Core.Models.SettingsEntry.FileSettingEntry>("UIDefaultLogo");
        // The logo is sent only when it is switched on and has a cloud id; otherwise LogoCloudId
        // stays unset.
        if (logo != null && logo.IsToggled && !string.IsNullOrEmpty(logo.CloudId))
        {
            theme.LogoCloudId = logo.CloudId;
        }

        return theme;
    }

    /// <summary>
    /// Lookup order is per-screen key, then "UIBackgroundOpacity", then the default, with stored
    /// values clamped to 0–100, so 150 yields 100 and -5 yields 0.
    /// </summary>
    private int ReadOpacity(string opacitySettingKey)
    {
        if (!string.IsNullOrEmpty(opacitySettingKey))
        {
            int? screen = TryGet<int?>(opacitySettingKey);
            if (screen.HasValue)
            {
                return Math.Clamp(screen.Value, 0, 100);
            }
        }

        int? shared = TryGet<int?>("UIBackgroundOpacity");
        return shared.HasValue ? Math.Clamp(shared.Value, 0, 100) : DefaultOpacityPercent;
    }

    /// <summary>
    /// Any exception from the settings lookup becomes default(T), which is null for int? and for
    /// reference types, so callers treat a failed read like a missing value.
    /// </summary>
    private T TryGet<T>(string key)
    {
        try
        {
            return _settings.GetValue<T>(key);
        }
        catch
        {
            return default;
        }
    }

    private void OnSettingChanged(object sender, SettingsLibrary.Models.SettingValueChangedEventArgs e)
    {
        // A null key becomes empty so the string checks below cannot throw.
        string key = e.Key ?? string.Empty;
        // Matching is by prefix or substring, so per-screen keys such as "WelcomeBgOpacity" or
        // "WelcomeScreenBackground" count. The event does not say which key changed, so listeners
        // rebuild the whole theme.
        bool relevant = key.StartsWith("UIColors", StringComparison.Ordinal)
                        || key.Contains("Background", StringComparison.Ordinal)
                        || key.Contains("BgOpacity", StringComparison.Ordinal)
                        || key == "UIDefaultLogo";
        if (relevant)
        {
            ThemeChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public void Dispose()
    {
        // Without this the settings service keeps a reference to this provider through the handler
        // and keeps calling it.
        _settings.AnyValueChanged -= OnSettingChanged;
    }
}
