/*
 * A view model for a screen-design settings page. It reads six color entries, a theme name, the
 * background opacity, a dashboard icon position and opacity, and background and logo media from
 * the settings service, and exposes them for binding. Each user edit is written straight back with
 * SaveSettingAsync and usually logged to telemetry. Choosing a theme overwrites all six color rows
 * from a preset and saves each one. A reset reapplies the default preset and removes the
 * background, logo and opacity keys. The constructor subscribes to AnyValueChanged so the
 * background and logo previews refresh when those keys change, and Dispose removes that handler.
 */
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Models;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Design.Screen
{
    public class ScreenSettingsMainViewModel : SettingsViewModelBase
    {
        private readonly ISettingsService _settingsService;
        private readonly FileTypeMauiMapper _fileTypeMapper;
        private readonly BlazorMediaHelperService _mediaServer;
        private readonly BlazorUserDialogService _userDialogs;
        private readonly SettingsL10n _l10n;
        private readonly IAppTelemetry _telemetry;

        private bool _isBackgroundVideo;
        private bool _showFullscreen;

        /// <summary>
        /// Starts at index 7, the same fallback LoadSettings uses when WelcomeDashPos is unset.
        /// </summary>
        public WelcomePositionModel DashIconPos { get; } = new WelcomePositionModel(7);
        /// <summary>
        /// Kept as a string, with the same "100" fallback that LoadSettings applies.
        /// </summary>
        private string _dashOpacity = "100";

        /// <summary>
        /// ApplyTheme and the preview properties address these rows by position: 0 background, 1
        /// primary, 2 secondary, 3 button background, 4 button text, 5 countdown. Reordering or
        /// inserting rows changes which setting each index touches. The initial entries equal the
        /// purple-dream preset, so the page shows that theme before LoadSettings runs.
        /// </summary>
        public ColorRowModel[] ColorRows { get; } = new[]
        {
            new ColorRowModel("BackgroundColor", "UIColorsBackground") { Entry = new ColorSettingEntry { Color1="#3E1C96", Color2="#0C0A1D", FillType=ColorFillType.Gradient, GradientType=ColorGradientType.Radial } },
            new ColorRowModel("Primary", "UIColorsPrimary") { Entry = new ColorSettingEntry { Color1="#B692F6", Color2="#F43F5E", FillType=ColorFillType.Solid } },
            new ColorRowModel("Secondary", "UIColorsSecondary") { Entry = new ColorSettingEntry { Color1="#F9A8D4", Color2="#F79009", FillType=ColorFillType.Solid } },
            new ColorRowModel("ButtonBG", "UIColorsButtonBG") { Entry = new ColorSettingEntry { Color1="#9E77ED", Color2="#6941C6", FillType=ColorFillType.Gradient, GradientType=ColorGradientType.Linear } },
            new ColorRowModel("ButtonText", "UIColorsButtonText") { Entry = new ColorSettingEntry { Color1="#FFFFFF", Color2="#E4E7EC", FillType=ColorFillType.Solid } },
            new ColorRowModel("CountdownColor", "UIColorsCountdown") { Entry = new ColorSettingEntry { Color1="#F472B6", Color2="#7F56D9", FillType=ColorFillType.Solid } },
        };

        /// <summary>
        /// -1 means no color popover is open. Any other value is the ColorRows index whose popover
        /// is shown.
        /// </summary>
        private int _openPopoverIndex = -1;
        /// <summary>
        /// These defaults match the fallbacks in LoadSettings and the values
        /// ApplyMainScreenResetAsync restores.
        /// </summary>
        private string _selectedTheme = "purple-dream";
        private int _backgroundOpacity = 20;
        private string _backgroundMediaSrc = BoothBackgroundDefaults.Sample;
        private string _logoMediaSrc = "";
        private bool _logoEnabled = true;

        public ScreenSettingsMainViewModel(
            ISettingsService settingsService,
            FileTypeMauiMapper fileTypeMapper,
            BlazorMediaHelperService mediaServer,
            BlazorUserDialogService userDialogs,
            SettingsL10n l10n,
            IAppTelemetry telemetry)
            : base(settingsService)
        {
            _settingsService = settingsService;
            _fileTypeMapper = fileTypeMapper;
            _mediaServer = mediaServer;
            _userDialogs = userDialogs;
            _l10n = l10n;
            _telemetry = telemetry;
            // Paired with the unsubscribe in Dispose. While subscribed, the service holds a
            // reference to this view model and calls OnSettingChanged on every change.
            _settingsService.AnyValueChanged += OnSettingChanged;
        }

        /// <summary>
        /// Routes the base class's reload hook into the same path the page uses for its first load.
        /// </summary>
        protected override void ReloadSettings() => LoadSettings();

        /// <summary>
        /// Reads every color row, then the scalar settings with their fallbacks, then rebuilds both
        /// media previews. All of this runs inside one try block, so an exception at any step skips
        /// the remaining steps, including the final notification.
        /// </summary>
        public void LoadSettings()
        {
            try
            {
                foreach (var row in ColorRows) LoadColorRow(row);
                // This assignment goes through the BackgroundOpacity setter, which saves the
                // value. When the key is unset, the fallback 20 is written back to
                // UIBackgroundOpacity.
                BackgroundOpacity = _settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20;
                SelectedTheme = _settingsService.GetValue<string>("UIColorsTheme") ?? "purple-dream";
                // Sets ActiveIndex directly rather than through SetDashIconPos, so loading neither
                // saves nor logs.
                DashIconPos.ActiveIndex = _settingsService.GetValue<int?>("WelcomeDashPos") ?? 7;
                // Writes the field instead of the DashOpacity setter for the same reason: loading
                // must not save or log.
                _dashOpacity = _settingsService.GetValue<string>("WelcomeDashOpacity") ?? "100";
                LoadBackgroundPreview();
                LoadLogoPreview();
                // An empty property name tells bindings that every property changed. This covers
                // the fields and nested models assigned above, which raise no notification of
                // their own.
                OnPropertyChanged(string.Empty);
            }
            catch { }
        }

        public string DashOpacity
        {
            get => _dashOpacity;
            // The save and the log run on every assignment, because the result of SetProperty is
            // not checked, even when the value is unchanged.
            set
            {
                SetProperty(ref _dashOpacity, value);
                _telemetry?.Log("setting_changed", ("setting_key", "WelcomeDashOpacity"));
                _settingsService.SaveSettingAsync("WelcomeDashOpacity", value);
            }
        }

        /// <summary>
        /// ActiveIndex lives on a nested model with no notification here, so this method saves the
        /// index and then raises the all-properties notification to refresh the icon-position
        /// bindings.
        /// </summary>
        public void SetDashIconPos(int i)
        {
            DashIconPos.ActiveIndex = i;
            _telemetry?.Log("setting_changed", ("setting_key", "WelcomeDashPos"));
            _settingsService.SaveSettingAsync("WelcomeDashPos", i);
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// A method form of the DashOpacity setter for callers that pass a callback rather than
        /// bind the property.
        /// </summary>
        public void SetDashOpacity(string v) => DashOpacity = v;

        public int OpenPopoverIndex { get => _openPopoverIndex; set => SetProperty(ref _openPopoverIndex, value); }

        /// <summary>
        /// Toggling the open row closes it, and toggling another row switches to that row. For
        /// example, with 2 open, TogglePopover(2) sets -1, while TogglePopover(3) sets 3.
        /// </summary>
        public void TogglePopover(int index)
        {
            OpenPopoverIndex = OpenPopoverIndex == index ? -1 : index;
            _telemetry.Log("screen_design_color_popover_toggled",
                ("color_row_index", index),
                ("selected_theme", SelectedTheme ?? ""));
        }

        public void ClosePopover()
        {
            OpenPopoverIndex = -1;
            _telemetry.Log("screen_design_color_popover_closed");
        }

        /// <summary>
        /// Keeps the row's current entry when the key has no stored value (null) or the read
        /// throws. The row then keeps its preset default or its last loaded entry.
        /// </summary>
        private void LoadColorRow(ColorRowModel row)
        {
            try
            {
                var entry = _settingsService.GetValue<ColorSettingEntry>(row.SettingsKey);
                if (entry != null) row.Entry = entry;
            }
            catch { }
        }

        /// <summary>
        /// The index must be 0 to 5, or indexing the array throws. The row's current Entry object
        /// is saved as is, so callers change row.Entry first and then call this.
        /// </summary>
        public void SaveColorRow(int index)
        {
            var row = ColorRows[index];
            _telemetry?.Log("setting_changed", ("setting_key", row.SettingsKey));
            _settingsService.SaveSettingAsync(row.SettingsKey, row.Entry);
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Only updates the bound value. Persisting the theme name happens in ApplyTheme.
        /// </summary>
        public string SelectedTheme { get => _selectedTheme; set => SetProperty(ref _selectedTheme, value); }

        /// <summary>
        /// The public path for the theme picker, which adds the telemetry event. The reset calls
        /// ApplyTheme directly instead.
        /// </summary>
        public void SelectTheme(string themeName)
        {
            ApplyTheme(themeName);
            _telemetry.Log("screen_design_theme_selected",
                ("theme", themeName ?? ""), ("is_custom", themeName == "custom"));
        }

        /// <summary>
        /// The theme name is saved first. For "custom", only the name is saved and the current rows
        /// stay as they are. Any other name, including an unknown one, reaches the discard arm and
        /// gets the purple-dream colors. The given name is still stored: "foo" saves "foo" as
        /// UIColorsTheme alongside the purple-dream entries.
        /// </summary>
        private void ApplyTheme(string themeName)
        {
            SelectedTheme = themeName;
            _settingsService.SaveSettingAsync("UIColorsTheme", themeName);
            if (themeName == "custom") { OnPropertyChanged(string.Empty); return; }

            // The tuple order must match the ColorRows index order, because the six elements are
            // assigned to rows 0 to 5 by position below.
            var (bg, primary, secondary, btnBg, btnText, countdown) = themeName switch
            {
                "ocean-breeze" => (
                    new ColorSettingEntry { Color1="#0D3B66", Color2="#061220", FillType=ColorFillType.Gradient, GradientType=ColorGradientType.Radial },
                    new ColorSettingEntry { Color1="#7DD3FC", Color2="#0EA5E9", FillType=ColorFillType.Solid },
                    new ColorSettingEntry { Color1="#67E8F9", Color2="#06B6D4", FillType=ColorFillType.Solid },
                    new ColorSettingEntry { Color1="#38BDF8", Color2="#0284C7", FillType=ColorFillType.Gradient, GradientType=ColorGradientType.Linear },
                    new ColorSettingEntry { Color1="#FFFFFF", Color2="#E0F2FE", FillType=ColorFillType.Solid },
                    new ColorSettingEntry { Color1="#38BDF8", Color2="#0369A1", FillType=ColorFillType.Solid }
                ),
                "sunset-glow" => (
                    new ColorSettingEntry { Color1="#3D1520", Color2="#1A0808", FillType=ColorFillType.Gradient, GradientType=ColorGradientType.Radial },
                    new ColorSettingEntry { Color1="#FCA5A5", Color2="#EF4444", FillType=ColorFillType.Solid },
                    new ColorSettingEntry { Color1="#FDE68A", Color2="#F59E0B", FillType=ColorFillType.Solid },
                    new ColorSettingEntry { Color1="#FB923C", Color2="#DC2626", FillType=ColorFillType.Gradient, GradientType=ColorGradientType.Linear },
                    new ColorSettingEntry { Color1="#FFFFFF", Color2="#FEF3C7", FillType=ColorFillType.Solid },
                    new ColorSettingEntry { Color1="#F87171", Color2="#FBBF24", FillType=ColorFillType.Gradient, GradientType=ColorGradientType.Linear }
                ),
                "dark-mode" => (
                    new ColorSettingEntry { Color1="#1E1E1E", Color2="#0A0A0A", FillType=ColorFillType.Gradient, GradientType=ColorGradientType.Radial },
                    new ColorSettingEntry { Color1="#F5F5F5", Color2="#A3A3A3", FillType=ColorFillType.Solid },
                    new ColorSettingEntry { Color1="#A3A3A3", Color2="#525252", FillType=ColorFillType.Solid },
                    new ColorSettingEntry { Color1="#F5F5F5", Color2="#D4D4D4", FillType=ColorFillType.Solid },
                    new ColorSettingEntry { Color1="#0A0A0A", Color2="#404040", FillType=ColorFillType.Solid },
                    new ColorSettingEntry { Color1="#E5E5E5", Color2="#A3A3A3", FillType=ColorFillType.Solid }
                ),
                "minimal-light" => (
                    new ColorSettingEntry { Color1="#FFFFFF", Color2="#F2F4F7", FillType=ColorFillType.Gradient, GradientType=ColorGradientType.Radial },
                    new ColorSettingEntry { Color1="#1D2939", Color2="#475467", FillType=ColorFillType.Solid },
                    new ColorSettingEntry { Color1="#667085", Color2="#344054", FillType=ColorFillType.Solid },
                    new ColorSettingEntry { Color1="#475467", Color2="#1D2939", FillType=ColorFillType.Gradient, GradientType=ColorGradientType.Linear },
                    new ColorSettingEntry { Color1="#FFFFFF", Color2="#F2F4F7", FillType=ColorFillType.Solid },
                    new ColorSettingEntry { Color1="#344054", Color2="#101828", FillType=ColorFillType.Solid }
                ),
                _ => ( // purple-dream default
                    new ColorSettingEntry { Color1="#3E1C96", Color2="#0C0A1D", FillType=ColorFillType.Gradient, GradientType=ColorGradientType.Radial },
                    new ColorSettingEntry { Color1="#B692F6", Color2="#F43F5E", FillType=ColorFillType.Solid },
                    new ColorSettingEntry { Color1="#F9A8D4", Color2="#F79009", FillType=ColorFillType.Solid },
                    new ColorSettingEntry { Color1="#9E77ED", Color2="#6941C6", FillType=ColorFillType.Gradient, GradientType=ColorGradientType.Linear },
                    new ColorSettingEntry { Color1="#FFFFFF", Color2="#E4E7EC", FillType=ColorFillType.Solid },
                    new ColorSettingEntry { Color1="#F472B6", Color2="#7F56D9", FillType=ColorFillType.Solid }
                )
            };

            ColorRows[0].Entry = bg;
            ColorRows[1].Entry = primary;
            ColorRows[2].Entry = secondary;
            ColorRows[3].Entry = btnBg;
            ColorRows[4].Entry = btnText;
            ColorRows[5].Entry = countdown;
            // SaveColorRow logs and notifies each time, so one theme change produces six saves,
            // six setting_changed events and six notifications before the final one.
            for (int i = 0; i < ColorRows.Length; i++) SaveColorRow(i);
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Logs the opening event and then shows a warning dialog. ApplyMainScreenResetAsync is
        /// handed to the dialog service next to the Reset label, and this is the only place that
        /// references it.
        /// </summary>
        public async Task OpenResetModalAsync()
        {
            _telemetry.Log("screen_design_reset_opened",
                ("tab", "main"),
                ("selected_theme", SelectedTheme ?? ""),
                ("background_opacity", BackgroundOpacity));

            await _userDialogs.ShowDialogMessageAsync(
                UserDialogNotifierType.Warning,
                _l10n["ResetMainConfirm"],
                _l10n["ResetToDefaults"],
                _l10n["Reset"],
                ApplyMainScreenResetAsync,
                _l10n["Cancel"]);
        }

        /// <summary>
        /// The event is logged before ApplyTheme, so it records the theme and opacity as they were
        /// before the reset.
        /// </summary>
        private Task ApplyMainScreenResetAsync()
        {
            _telemetry.Log("screen_design_reset_applied",
                ("tab", "main"),
                ("selected_theme", SelectedTheme ?? ""),
                ("background_opacity", BackgroundOpacity));

            // Reapplies the default preset, which saves the theme name and all six color rows. The
            // dashboard icon position and opacity are left unchanged.
            ApplyTheme("purple-dream");
            _settingsService.RemoveSettingAsync("UIDefaultBackground");
            _settingsService.RemoveSettingAsync("UIDefaultLogo");
            _settingsService.RemoveSettingAsync("UIBackgroundOpacity");
            // Assigns the field rather than the setter so that 20 is not saved back, and the
            // opacity key stays removed.
            _backgroundOpacity = 20;

            // Only the background preview is rebuilt here. LoadLogoPreview is not called in this
            // method.
            LoadBackgroundPreview();
            OnPropertyChanged(string.Empty);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds inline CSS from the current rows, replacing any null color with a fixed fallback.
        /// A gradient background with a radial type becomes a circle radial-gradient. Any other
        /// gradient becomes linear at the row's Angle: for example, angle 45 with colors A and B
        /// gives "linear-gradient(45deg, A, B)". A solid fill uses Color1 alone. The same value is
        /// emitted both as --preview-bg and as background.
        /// </summary>
        public string PreviewContainerStyle
        {
            get
            {
                var bg = ColorRows[0]; var e = bg.Entry;
                string bgStyle = e.FillType == ColorFillType.Gradient
                    ? (e.GradientType == ColorGradientType.Radial
                        ? $"radial-gradient(circle, {e.Color1 ?? "#3E1C96"}, {e.Color2 ?? "#0C0A1D"})"
                        : $"linear-gradient({bg.Angle}deg, {e.Color1 ?? "#3E1C96"}, {e.Color2 ?? "#0C0A1D"})")
                    : (e.Color1 ?? "#3E1C96");

                string primary   = ColorRows[1].Entry.Color1 ?? "#B692F6";
                string secondary = ColorRows[2].Entry.Color1 ?? "#F9A8D4";

                // The button background variable takes only Color1, even for a gradient fill. The
                // full gradient is built in PreviewBtnStyle.
                var be = ColorRows[3].Entry;
                string btnBg = be.Color1 ?? "#9E77ED";

                string btnText  = ColorRows[4].Entry.Color1 ?? "#FFFFFF";
                string countdown= ColorRows[5].Entry.Color1 ?? "#F472B6";

                return $"--preview-bg: {bgStyle}; " +
                       $"--preview-primary: {primary}; " +
                       $"--preview-secondary: {secondary}; " +
                       $"--preview-btn-bg: {btnBg}; " +
                       $"--preview-btn-text: {btnText}; " +
                       $"--preview-countdown: {countdown}; " +
                       $"background: {bgStyle};";
            }
        }

        /// <summary>
        /// Single-color accessors for markup that needs a plain color rather than the combined
        /// style string.
        /// </summary>
        public string PreviewPrimaryColor   => ColorRows[1].Entry.Color1 ?? "#B692F6";
        public string PreviewSecondaryColor => ColorRows[2].Entry.Color1 ?? "#F9A8D4";
        public string PreviewCountdownColor => ColorRows[5].Entry.Color1 ?? "#F43F5E";

        public string PreviewBtnStyle
        {
            get
            {
                var btn = ColorRows[3]; var be = btn.Entry;
                string btnText = ColorRows[4].Entry.Color1 ?? "#FFFFFF";
                // Every gradient button is rendered as linear at the row's Angle, whatever its
                // GradientType is.
                string btnBg = be.FillType == ColorFillType.Gradient
                    ? $"linear-gradient({btn.Angle}deg, {be.Color1 ?? "#9E77ED"}, {be.Color2 ?? "#6941C6"})"
                    : (be.Color1 ?? "#9E77ED");
                return $"background: {btnBg}; color: {btnText};";
            }
        }

        public int BackgroundOpacity
        {
            get => _backgroundOpacity;
            // Saves on every assignment, including the one made by LoadSettings.
            set { SetProperty(ref _backgroundOpacity, value); _settingsService.SaveSettingAsync("UIBackgroundOpacity", value); }
        }

        public string BackgroundMediaSrc
        {
            get => _backgroundMediaSrc;
            // The setter is private, so only LoadBackgroundPreview changes the value.
            private set => SetProperty(ref _backgroundMediaSrc, value);
        }

        public bool IsBackgroundVideo
        {
            get => _isBackgroundVideo;
            private set => SetProperty(ref _isBackgroundVideo, value);
        }

        /// <summary>
        /// This is derived and raises no event of its own, which is why LoadBackgroundPreview
        /// announces it explicitly.
        /// </summary>
        public bool HasBackground => !string.IsNullOrEmpty(BackgroundMediaSrc);

        /// <summary>
        /// Delegates the lookup of UIDefaultBackground to ScreenBackgroundResolver, then copies the
        /// source and the video flag it returns.
        /// </summary>
        public void LoadBackgroundPreview()
        {
            var bg = ScreenBackgroundResolver.Resolve(_settingsService, _fileTypeMapper, _mediaServer, "UIDefaultBackground");
            BackgroundMediaSrc = bg.Src;
            IsBackgroundVideo = bg.IsVideo;
            OnPropertyChanged(nameof(HasBackground));
        }

        public string LogoMediaSrc
        {
            get => _logoMediaSrc;
            private set => SetProperty(ref _logoMediaSrc, value);
        }

        public bool HasLogo => !string.IsNullOrEmpty(LogoMediaSrc);

        public bool LogoEnabled
        {
            get => _logoEnabled;
            private set => SetProperty(ref _logoEnabled, value);
        }

        /// <summary>
        /// Sorts the stored logo into cases. If the entry is missing or switched off, the logo is
        /// disabled with an empty source. If it is switched on but LocalId is negative, the logo is
        /// enabled with no image. If there is no processor, no file record or no file on disk, the
        /// logo is enabled with an empty source. Otherwise the file is registered with the media
        /// server. Any exception leaves the logo enabled with an empty source.
        /// </summary>
        public void LoadLogoPreview()
        {
            try
            {
                var logoEntry = _settingsService.GetValue<FileSettingEntry>("UIDefaultLogo");
                if (logoEntry == null || !logoEntry.IsToggled)
                {
                    LogoEnabled = false;
                    LogoMediaSrc = "";
                    OnPropertyChanged(nameof(HasLogo));
                    return;
                }
                LogoEnabled = true;
                if (logoEntry.LocalId < 0)
                {
                    LogoMediaSrc = "";
                    OnPropertyChanged(nameof(HasLogo));
                    return;
                }
                var processor = _fileTypeMapper.GetFileProcessorService(logoEntry.Type);
                var file = processor?.GetFile(logoEntry.LocalId);
                if (file == null || !FileHelper.Exists(file.LocalPath))
                {
                    LogoMediaSrc = "";
                    OnPropertyChanged(nameof(HasLogo));
                    return;
                }
                // Falls back to image/png when the file record carries no MIME type.
                var mime = file.MimeType ?? "image/png";
                // The fixed name "logo_main" is used on every call. The returned string is what
                // the markup uses as the logo's source.
                LogoMediaSrc = _mediaServer.RegisterFile("logo_main", file.LocalPath, mime);
                OnPropertyChanged(nameof(HasLogo));
            }
            catch
            {
                LogoEnabled = true;
                LogoMediaSrc = "";
                OnPropertyChanged(nameof(HasLogo));
            }
        }

        /// <summary>
        /// Only the background and logo keys trigger work here. Changes to color, theme or opacity
        /// keys from elsewhere appear only after LoadSettings runs again.
        /// </summary>
        private void OnSettingChanged(object? sender, SettingValueChangedEventArgs e)
        {
            if (e.Key == "UIDefaultBackground") LoadBackgroundPreview();
            if (e.Key == "UIDefaultLogo") LoadLogoPreview();
        }

        // ── Fullscreen ───────────────────────────────────────
        public bool ShowFullscreen
        {
            get => _showFullscreen;
            set => SetProperty(ref _showFullscreen, value);
        }

        /// <summary>
        /// The flag is set before logging, and the event records the current background and logo
        /// state alongside the theme.
        /// </summary>
        public void OpenFullscreen()
        {
            ShowFullscreen = true;

            _telemetry.Log("screen_design_preview_fullscreen_opened",
                ("tab", "main"),
                ("selected_theme", SelectedTheme ?? ""),
                ("is_background_video", IsBackgroundVideo),
                ("has_background", HasBackground),
                ("has_logo", HasLogo));
        }

        public void CloseFullscreen()
        {
            ShowFullscreen = false;
            _telemetry.Log("screen_design_preview_fullscreen_closed", ("tab", "main"));
        }

        /// <summary>
        /// Removes the handler added in the constructor, so the settings service no longer calls
        /// into this view model after disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _settingsService.AnyValueChanged -= OnSettingChanged;
        }
    }
}
