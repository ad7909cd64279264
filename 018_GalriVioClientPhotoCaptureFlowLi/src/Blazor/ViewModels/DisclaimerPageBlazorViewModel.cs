/*
 * Backs the disclaimer screen and turns settings into display text and CSS strings for the page.
 * The constructor loads the title, HTML body and background media once and subscribes to settings
 * and culture changes. Those three cached values are reloaded only when their keys change or the
 * culture changes. Color and button-label properties are read from settings on every access, so
 * for their keys the change handler only raises StateChanged. Accept and Deny log telemetry and
 * then hand the outcome to the session manager. Dispose must be called to detach the two event
 * handlers the constructor attaches.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Helpers;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels
{
    /// <summary>
    /// Blazor disclaimer ekranı ViewModel'i.
    /// Disclaimer başlık/açıklama, onay/ret aksiyonları ve color+background
    /// settings → Blazor/CSS çevirisini sağlar.
    /// </summary>
    public class DisclaimerPageBlazorViewModel : IDisposable
    {
        private readonly ISettingsService _settingsService;
        private readonly SessionManagerService _sessionManagerService;
        private readonly SettingsL10n _l10n;
        /// <summary>
        /// Both optional collaborators may be null and are passed unchanged to
        /// BoothBackgroundResolver.
        /// </summary>
        private readonly FileTypeMauiMapper? _fileTypeMapper;
        private readonly BlazorMediaHelperService? _mediaServer;
        private readonly IAppTelemetry _telemetry;

        /// <summary>
        /// Raised with no arguments after any state change, telling subscribers to re-read the
        /// properties.
        /// </summary>
        public event Action? StateChanged;

        /// <summary>
        /// The settings value wins whenever GetValue returns non-null, so an empty string stored in
        /// settings is shown as-is. The l10n text is used only when the setting is null.
        /// </summary>
        public string AcceptButtonText => _settingsService.GetValue<string>("GeneralAccept")
            ?? _l10n["Accept"];
        public string DenyButtonText => _settingsService.GetValue<string>("GeneralDeny")
            ?? _l10n["Deny"];

        public string Title { get; private set; } = string.Empty;
        public string DisclaimerHtml { get; private set; } = string.Empty;

        /// <summary>
        /// Holds the sample default only until the constructor's LoadBackgroundMedia call replaces
        /// it.
        /// </summary>
        public string BackgroundMediaSrc { get; private set; } = BoothBackgroundDefaults.Sample;

        public DisclaimerPageBlazorViewModel(
            ISettingsService settingsService,
            SessionManagerService sessionManagerService,
            SettingsL10n l10n,
            IAppTelemetry telemetry,
            FileTypeMauiMapper? fileTypeMapper = null,
            BlazorMediaHelperService? mediaServer = null)
        {
            _settingsService = settingsService;
            _sessionManagerService = sessionManagerService;
            _l10n = l10n;
            _telemetry = telemetry;
            _fileTypeMapper = fileTypeMapper;
            _mediaServer = mediaServer;

            // These handlers keep this instance reachable from the services until Dispose removes
            // them.
            _settingsService.AnyValueChanged += OnSettingsChanged;
            _l10n.CultureChanged += OnL10nCultureChanged;

            // Both loads run before the constructor returns, so Title, DisclaimerHtml and the
            // background fields are already populated when the page first reads them.
            LoadFromSettings();
            LoadBackgroundMedia();
        }

        /// <summary>
        /// Title and DisclaimerHtml are built with _l10n, so a culture change must rebuild the
        /// cached copies before subscribers are notified.
        /// </summary>
        private void OnL10nCultureChanged()
        {
            LoadFromSettings();
            LoadBackgroundMedia();
            NotifyStateChanged();
        }

        // ── Color + background CSS ──────────────────────────────────────

        private ColorSettingEntry? LoadColorEntry(string key)
        {
            // Any exception from GetValue becomes null, so every color getter below falls back to
            // its hard-coded default instead of throwing.
            try { return _settingsService.GetValue<ColorSettingEntry>(key); }
            catch { return null; }
        }

        /// <summary>
        /// Nothing here is cached: each access re-reads the setting, so a change to one of these
        /// keys only needs a notification.
        /// </summary>
        public string BackgroundColor => LoadColorEntry("UIColorsBackground")?.Color1 ?? "#3E1C96";
        public string BackgroundColor2 => LoadColorEntry("UIColorsBackground")?.Color2 ?? "#0C0A1D";
        public string PrimaryColor => LoadColorEntry("UIColorsPrimary")?.Color1 ?? "#B692F6";
        public string SecondaryColor => LoadColorEntry("UIColorsSecondary")?.Color1 ?? "#F9A8D4";
        public string ButtonTextColor => LoadColorEntry("UIColorsButtonText")?.Color1 ?? "#FFFFFF";
        public string ButtonBgColor => LoadColorEntry("UIColorsButtonBG")?.Color1 ?? "#9E77ED";

        public string ButtonBgCss
        {
            get
            {
                // Any fill type other than Solid yields a 135deg linear gradient whatever its
                // GradientType. For example, Color1 "#111111" with Color2 null gives
                // "linear-gradient(135deg, #111111, #6941C6)".
                var entry = LoadColorEntry("UIColorsButtonBG");
                if (entry is null) return "#9E77ED";
                if (entry.FillType != ColorFillType.Solid)
                    return $"linear-gradient(135deg, {entry.Color1 ?? "#9E77ED"}, {entry.Color2 ?? "#6941C6"})";
                return entry.Color1 ?? "#9E77ED";
            }
        }

        public string PrimaryTitleStyle
        {
            get
            {
                // A missing entry or a Solid fill produces plain colored text. A gradient is
                // painted as a background clipped to the text with a transparent fill so it shows
                // through the letters. Radial becomes a circle and every other gradient type
                // becomes a 135deg linear gradient.
                var entry = LoadColorEntry("UIColorsPrimary");
                if (entry is null || entry.FillType == ColorFillType.Solid)
                {
                    var s = entry?.Color1 ?? "#B692F6";
                    return $"background: none; color: {s}; -webkit-text-fill-color: {s};";
                }

                var c1 = entry.Color2 ?? "#F9A8D4";
                var bg = entry.GradientType == ColorGradientType.Radial
                    ? $"radial-gradient(circle, {entry.Color1 ?? "#B692F6"}, {c1})"
                    : $"linear-gradient(135deg, {entry.Color1 ?? "#B692F6"}, {c1})";
                return $"background: {bg}; -webkit-background-clip: text; -webkit-text-fill-color: transparent; background-clip: text;";
            }
        }

        public string BackgroundColorStyle => BuildBackgroundColorStyle();

        private string BuildBackgroundColorStyle()
        {
            var entry = LoadColorEntry("UIColorsBackground");
            // With no entry, the default is a centered ellipse radial gradient. A linear gradient
            // is emitted without an angle, so CSS applies its default top-to-bottom direction.
            if (entry is null) return "radial-gradient(ellipse at center, #3E1C96 0%, #0C0A1D 100%)";
            if (entry.FillType == ColorFillType.Solid) return entry.Color1 ?? "#3E1C96";
            if (entry.GradientType == ColorGradientType.Radial)
                return $"radial-gradient(circle, {entry.Color1 ?? "#3E1C96"}, {entry.Color2 ?? "#0C0A1D"})";
            return $"linear-gradient({entry.Color1 ?? "#3E1C96"}, {entry.Color2 ?? "#0C0A1D"})";
        }

        // ── Background media (video/image) ─────────────────────────────

        public bool IsBackgroundVideo { get; private set; }
        public bool HasBackgroundMedia => !string.IsNullOrEmpty(BackgroundMediaSrc);
        /// <summary>
        /// The setting is a percentage. The default 20 gives 0.2 and 75 gives 0.75. The value is
        /// not clamped.
        /// </summary>
        public double BgOpacity => (_settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20) / 100.0;

        private void LoadBackgroundMedia()
        {
            // The resolver supplies both the source and the video flag from "UIDefaultBackground".
            // An empty Src makes HasBackgroundMedia false.
            var bg = BoothBackgroundResolver.Resolve(_settingsService, _fileTypeMapper, _mediaServer, "UIDefaultBackground");
            BackgroundMediaSrc = bg.Src;
            IsBackgroundVideo = bg.IsVideo;
        }

        /// <summary>
        /// Public, so a caller can force a reload. It does not raise StateChanged itself.
        /// </summary>
        public void LoadFromSettings()
        {
            Title = DisclaimerContent.Title(_settingsService, _l10n);
            DisclaimerHtml = DisclaimerContent.Html(_settingsService, _l10n);
        }

        private void OnSettingsChanged(object? sender, SettingValueChangedEventArgs e)
        {
            // Disclaimer and background keys must reload cached values before notifying. The
            // return statements keep a key from being handled twice.
            if (e.Key == "DisclaimerTitle" || e.Key == "DisclaimerText")
            {
                LoadFromSettings();
                NotifyStateChanged();
                return;
            }

            if (e.Key == "UIDefaultBackground")
            {
                LoadBackgroundMedia();
                NotifyStateChanged();
                return;
            }

            // These values are read live, so only a notification is needed.
            if (e.Key == "UIColorsBackground" ||
                e.Key == "UIColorsPrimary" ||
                e.Key == "UIColorsSecondary" ||
                e.Key == "UIColorsButtonBG" ||
                e.Key == "UIColorsButtonText" ||
                e.Key == "GeneralAccept" ||
                e.Key == "GeneralDeny")
            {
                NotifyStateChanged();
            }
        }

        public void Accept()
        {
            _telemetry.Event("disclaimer_accepted");
            _telemetry.Log("disclaimer_accepted");
            // Telemetry is sent before the session call, so it is recorded even if that call
            // throws.
            _sessionManagerService.SetDisclaimerAccepted();
        }

        public void Deny()
        {
            _telemetry.Event("disclaimer_declined");
            _telemetry.Log("disclaimer_declined");
            // Declining clears the whole session and passes true for the updateUi parameter.
            _sessionManagerService.ClearSession(true);
        }

        private void NotifyStateChanged() => StateChanged?.Invoke();

        /// <summary>
        /// Detaches the handlers in the reverse order of attachment. Without this, changes made
        /// after the page closes would still reach this instance.
        /// </summary>
        public void Dispose()
        {
            _l10n.CultureChanged -= OnL10nCultureChanged;
            _settingsService.AnyValueChanged -= OnSettingsChanged;
        }
    }
}
