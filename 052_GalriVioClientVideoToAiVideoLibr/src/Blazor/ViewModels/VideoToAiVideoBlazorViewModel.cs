/*
 * Supplies a Blazor page with what it shows for picking a video-to-AI-video effect: the effect
 * list from the video service, the button and title texts, colour and gradient CSS strings built
 * from settings with fixed fallback colours, and the background media source. The constructor
 * subscribes to settings changes and resolves the background media once. After that, every
 * settings change reloads the media when a background key changed and always raises StateChanged
 * so the page re-renders. The colour and text getters read settings on every access rather than
 * caching. Dispose detaches the settings handler.
 */
using System;
using System.Collections.ObjectModel;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.VideoToAiVideoLibrary.Models;
using GalriVio.Client.VideoToAiVideoLibrary.Models.ViewModels;
using GalriVio.Client.VideoToAiVideoLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;

namespace GalriVio.Client.VideoToAiVideoLibrary.UI.MAUI.Blazor.ViewModels
{
    public class VideoToAiVideoBlazorViewModel : IDisposable
    {
        private readonly ISettingsService _settingsService;
        private readonly VideoToAiVideoService _videoToAiVideoService;
        private readonly SessionManagerService _sessionManagerService;
        private readonly FileTypeMauiMapper _fileTypeMapper;
        private readonly BlazorMediaHelperService _mediaServer;
        private readonly IGuestContentTexts _texts;

        /// <summary>
        /// This default is overwritten in the constructor by LoadBackgroundMedia, so it only shows
        /// before construction finishes.
        /// </summary>
        public string BackgroundMediaSrc { get; private set; } = CommonStyleSetLibrary.UI.MAUI.Helpers.BoothBackgroundDefaults.Sample;

        /// <summary>
        /// Raised from OnAnySettingChanged for every settings change, whatever the key.
        /// </summary>
        public event Action? StateChanged;

        public VideoToAiVideoBlazorViewModel(
            ISettingsService settingsService,
            VideoToAiVideoService videoToAiVideoService,
            SessionManagerService sessionManagerService,
            IGuestContentTexts texts,
            FileTypeMauiMapper? fileTypeMapper = null,
            BlazorMediaHelperService? mediaServer = null)
        {
            _settingsService = settingsService;
            _videoToAiVideoService = videoToAiVideoService;
            _sessionManagerService = sessionManagerService;
            _texts = texts;
            // Both mappers may still be null here; they are passed unchanged to the background
            // resolver in LoadBackgroundMedia.
            _fileTypeMapper = fileTypeMapper!;
            _mediaServer = mediaServer!;

            // Paired with the unsubscribe in Dispose; while subscribed, the settings service holds
            // a reference to this instance.
            _settingsService.AnyValueChanged += OnAnySettingChanged;
            LoadBackgroundMedia();
        }

        public ObservableCollection<VideoToAiVideoCurrentEventViewModel> Effects => _videoToAiVideoService.VideoToAiVideosOfCurrentEvent;

        public string GoBackButtonText => _settingsService.GetValue<string>("GeneralGoBack") ?? "GO BACK";

        /// <summary>
        /// When the setting is null, the title comes from the text key "SelectAIVideoEffect"
        /// instead.
        /// </summary>
        public string AIVideoTitleText => _settingsService.GetValue<string>("VideoToAiVideoPageTitle") ?? _texts.Get("SelectAIVideoEffect");

        public void GoBack()
        {
            _sessionManagerService.GoBack();
        }

        /// <summary>
        /// Any exception from reading or converting the stored value becomes null, so every colour
        /// getter falls back to its hard-coded default instead of throwing.
        /// </summary>
        private GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry? LoadColorEntry(string key)
        {
            try { return _settingsService.GetValue<GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry>(key); }
            catch { return null; }
        }

        public string BackgroundColor
        {
            get
            {
                var bg = LoadColorEntry("UIColorsBackground");
                return bg?.Color1 ?? "#3E1C96";
            }
        }

        public string PrimaryColor
        {
            get
            {
                var primary = LoadColorEntry("UIColorsPrimary");
                return primary?.Color1 ?? "#B692F6";
            }
        }

        public string SecondaryColor
        {
            get
            {
                var secondary = LoadColorEntry("UIColorsSecondary");
                return secondary?.Color1 ?? "#F9A8D4";
            }
        }

        // Full CSS value for primary color (handles gradients)
        public string PrimaryColorCss
        {
            get
            {
                var entry = LoadColorEntry("UIColorsPrimary");
                // A solid fill uses only Color1. Any other fill becomes a gradient, where a
                // missing Color2 defaults to the secondary fallback. For example, a linear entry
                // with Color1 "#111111" and no Color2 gives "linear-gradient(135deg, #111111,
                // #F9A8D4)".
                if (entry == null) return "#B692F6";
                if (entry.FillType == GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorFillType.Solid)
                    return entry.Color1 ?? "#B692F6";
                var c1 = entry.Color1 ?? "#B692F6";
                var c2 = entry.Color2 ?? "#F9A8D4";
                if (entry.GradientType == GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorGradientType.Radial)
                    return $"radial-gradient(circle, {c1}, {c2})";
                return $"linear-gradient(135deg, {c1}, {c2})";
            }
        }

        // CTA button color settings
        public string ButtonTextColor
        {
            get
            {
                var entry = LoadColorEntry("UIColorsButtonText");
                return entry?.Color1 ?? "#FFFFFF";
            }
        }

        public string ButtonBgCss
        {
            get
            {
                var bg = LoadColorEntry("UIColorsButtonBG");
                if (bg == null) return "#9E77ED";
                // Unlike PrimaryColorCss, GradientType is ignored here, so every non-solid fill
                // becomes a 135-degree linear gradient.
                if (bg.FillType != GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorFillType.Solid)
                {
                    var c1 = bg.Color1 ?? "#9E77ED";
                    var c2 = bg.Color2 ?? "#6941C6";
                    return $"linear-gradient(135deg, {c1}, {c2})";
                }
                return bg.Color1 ?? "#9E77ED";
            }
        }

        public bool IsBackgroundVideo { get; private set; } = false;
        public bool HasBackgroundMedia => !string.IsNullOrEmpty(BackgroundMediaSrc);
        /// <summary>
        /// The setting is read as a whole percent: a missing value gives 20 → 0.2, and 45 gives
        /// 0.45. The result is not clamped to 0–1.
        /// </summary>
        public double BgOpacity => (_settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20) / 100.0;

        public string BackgroundColorStyle => BuildBackgroundColorStyle();

        private string BuildBackgroundColorStyle()
        {
            var bg = LoadColorEntry("UIColorsBackground");
            // A missing entry gives a fixed radial ellipse, not the solid colour that
            // BackgroundColor falls back to.
            if (bg == null) return "radial-gradient(ellipse at center, #3E1C96 0%, #0C0A1D 100%)";
            if (bg.FillType == GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorFillType.Solid)
                return bg.Color1 ?? "#3E1C96";
            if (bg.GradientType == GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorGradientType.Radial)
                return $"radial-gradient(circle, {bg.Color1 ?? "#3E1C96"}, {bg.Color2 ?? "#0C0A1D"})";
            // No angle is given, so CSS uses its default top-to-bottom direction, unlike the
            // 135-degree gradients above.
            return $"linear-gradient({bg.Color1 ?? "#3E1C96"}, {bg.Color2 ?? "#0C0A1D"})";
        }

        private void LoadBackgroundMedia()
        {
            // The screen-specific key is passed to the resolver, which returns the source and
            // whether it is a video.
            var bg = GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services.BoothBackgroundResolver.Resolve(
                _settingsService, _fileTypeMapper, _mediaServer, "VideoToAiVideoScreenBackground");
            BackgroundMediaSrc = bg.Src;
            IsBackgroundVideo = bg.IsVideo;
        }

        private void OnAnySettingChanged(object? sender, SettingValueChangedEventArgs e)
        {
            // Key matching is exact and case-sensitive, and only these two keys trigger a media
            // reload. Other keys only cause a re-render, which is enough because the colour
            // getters re-read settings on each access.
            if (e.Key == "VideoToAiVideoScreenBackground" || e.Key == "UIDefaultBackground") LoadBackgroundMedia();
            // Always re-render - color settings changed (UIColorsButtonBG, UIColorsPrimary, UIColorsButtonText etc.)
            StateChanged?.Invoke();
        }

        public void Dispose()
        {
            // Without this, the settings service would keep invoking the handler and keep this
            // instance alive after the page is gone.
            _settingsService.AnyValueChanged -= OnAnySettingChanged;
        }
    }
}
