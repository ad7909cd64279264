/*
 * Holds the state of the interactive prompt form and passes the user's answers to the session
 * manager. The constructor subscribes to settings, culture and two session events, then loads the
 * background media and the prompt needs. When a new session is created or an effect is selected,
 * the form is cleared and the prompt needs are re-fetched so answers from the previous session are
 * not carried over. Select and toggle methods log telemetry and notify; the text update methods
 * only store the value. Submit, Skip and GoBack each end in exactly one session-manager call.
 * SurveyUiField is a separate per-field model whose FieldType string drives its rendering flags.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Helpers;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels
{
    /// <summary>
    /// Blazor interactive prompt form ekranı ViewModel'i.
    /// Form state, settings ve session aksiyonlarını yönetir.
    /// </summary>
    public class InteractivePromptFormBlazorViewModel : IDisposable
    {
        private readonly ISettingsService _settingsService;
        private readonly SessionManagerService _sessionManagerService;
        private readonly SettingsL10n _l10n;
        private readonly FileTypeMauiMapper? _fileTypeMapper;
        private readonly BlazorMediaHelperService? _mediaServer;
        private readonly IAppTelemetry _telemetry;

        /// <summary>
        /// Raised with no arguments whenever the page should re-read its properties.
        /// </summary>
        public event Action? StateChanged;

        // ── Labels: settings value first, SettingsL10n as fallback ──

        public string Title => _l10n["InteractivePromptOptions"];
        /// <summary>
        /// A non-null settings value, even an empty string, takes priority over the l10n fallback.
        /// </summary>
        public string GoBackButtonText => _settingsService.GetValue<string>("GeneralGoBack")
            ?? _l10n["GoBack"];
        public string SkipButtonText => _settingsService.GetValue<string>("GeneralSkip")
            ?? _l10n["Skip"];
        public string SubmitButtonText => _settingsService.GetValue<string>("GeneralSubmit")
            ?? _l10n["Submit"];

        /// <summary>
        /// Constant; the skip button is never hidden by this view model.
        /// </summary>
        public bool IsSkipVisible => true;

        // ── State ──

        public InteractivePromptNeeds PromptNeeds { get; private set; } = new();

        public string Name { get; private set; } = string.Empty;
        public string Number { get; private set; } = string.Empty;
        public string CustomPrompt { get; private set; } = string.Empty;
        public string SelectedColor { get; private set; } = string.Empty;
        public string SelectedScene { get; private set; } = string.Empty;
        public string SelectedWeather { get; private set; } = string.Empty;
        /// <summary>
        /// Get-only: the same set instance is cleared and refilled, so references held by the page
        /// stay valid.
        /// </summary>
        public HashSet<string> SelectedInterests { get; } = new();

        // Background comes from settings; the sample background is the default.
        public string BackgroundMediaSrc { get; private set; } = BoothBackgroundDefaults.Sample;

        public static readonly string[] ColorOptions =
        {
            "Red", "Orange", "Yellow", "Green", "Blue", "Purple"
        };
        public static readonly string[] InterestOptions =
        {
            "Cars", "Sports", "Travel", "Movies", "Music", "Gaming", "Fashion", "Technology", "Nature"
        };
        public static readonly string[] SceneOptions =
        {
            "Beach", "City", "Forest", "Mountains", "Studio", "Party"
        };
        public static readonly string[] WeatherOptions =
        {
            "Sunny", "Cloudy", "Rainy", "Snowy", "Foggy", "Stormy"
        };

        /// <summary>
        /// Four event subscriptions are made here, and Dispose must undo all of them.
        /// </summary>
        public InteractivePromptFormBlazorViewModel(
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

            _settingsService.AnyValueChanged += OnSettingsChanged;
            _l10n.CultureChanged += OnL10nCultureChanged;

            // Both session events share one handler, so selecting an effect resets the form
            // exactly as creating a session does.
            _sessionManagerService.SessionCreated += OnSessionStateReset;
            _sessionManagerService.SessionEffectSelected += OnSessionStateReset;

            LoadBackgroundMedia();
            ReloadPromptNeeds();
        }

        private void OnL10nCultureChanged()
        {
            LoadBackgroundMedia();
            NotifyStateChanged();
        }

        /// <summary>
        /// The event argument is ignored; only the fact that the event was raised matters.
        /// </summary>
        private void OnSessionStateReset(object? sender, SessionResultEntity e)
        {
            ResetForm();
            ReloadPromptNeeds();
            NotifyStateChanged();
        }

        /// <summary>
        /// Clears only the user's answers. PromptNeeds and the background are handled elsewhere.
        /// </summary>
        private void ResetForm()
        {
            Name = string.Empty;
            Number = string.Empty;
            CustomPrompt = string.Empty;
            SelectedColor = string.Empty;
            SelectedScene = string.Empty;
            SelectedWeather = string.Empty;
            SelectedInterests.Clear();
        }

        private void ReloadPromptNeeds()
        {
            // A null result is replaced by a default instance, so PromptNeeds is never null.
            PromptNeeds = _sessionManagerService.GetInteractivePromptNeeds() ?? new InteractivePromptNeeds();
        }

        // ── Color + background CSS ──────────────────────────────────────

        private ColorSettingEntry? LoadColorEntry(string key)
        {
            // Any exception from GetValue returns null, which sends each color property to its
            // default.
            try { return _settingsService.GetValue<ColorSettingEntry>(key); }
            catch { return null; }
        }

        /// <summary>
        /// Re-read on every access and never cached, so a settings change only requires a
        /// notification.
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
                // Every non-Solid fill produces a 135deg linear gradient regardless of its
                // GradientType. A missing Color2 becomes "#6941C6".
                var entry = LoadColorEntry("UIColorsButtonBG");
                if (entry is null) return "#9E77ED";
                if (entry.FillType != ColorFillType.Solid)
                    return $"linear-gradient(135deg, {entry.Color1 ?? "#9E77ED"}, {entry.Color2 ?? "#6941C6"})";
                return entry.Color1 ?? "#9E77ED";
            }
        }

        public string BackgroundColorStyle => BuildBackgroundColorStyle();

        private string BuildBackgroundColorStyle()
        {
            var entry = LoadColorEntry("UIColorsBackground");
            // With no entry, a default ellipse radial gradient is used. Solid uses Color1, Radial
            // uses a circle, and anything else uses a linear gradient with CSS's default
            // top-to-bottom direction.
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
        /// The setting is a percentage: 20 (the default) gives 0.2 and 50 gives 0.5. The value is
        /// not clamped.
        /// </summary>
        public double BgOpacity => (_settingsService.GetValue<int?>("UIBackgroundOpacity") ?? 20) / 100.0;

        private void LoadBackgroundMedia()
        {
            // The media source and the video flag come as a pair from the resolver. An empty Src
            // makes HasBackgroundMedia false.
            var bg = BoothBackgroundResolver.Resolve(_settingsService, _fileTypeMapper, _mediaServer, "UIDefaultBackground");
            BackgroundMediaSrc = bg.Src;
            IsBackgroundVideo = bg.IsVideo;
        }

        private void OnSettingsChanged(object? sender, SettingValueChangedEventArgs e)
        {
            // Background media is cached, so it must be reloaded before notifying. The return
            // statement skips the key list below.
            if (e.Key == "UIDefaultBackground")
            {
                LoadBackgroundMedia();
                NotifyStateChanged();
                return;
            }

            // Colors and button labels are read live, so notifying is enough for them.
            if (e.Key == "UIColorsBackground" ||
                e.Key == "UIColorsPrimary" ||
                e.Key == "UIColorsSecondary" ||
                e.Key == "UIColorsButtonBG" ||
                e.Key == "UIColorsButtonText" ||
                e.Key == "GeneralGoBack" ||
                e.Key == "GeneralSkip" ||
                e.Key == "GeneralSubmit")
            {
                NotifyStateChanged();
            }
        }

        // ── Form bindings ──────────────────────────────────────────────

        public void UpdateName(string? value) => Name = value ?? string.Empty;
        public void UpdateNumber(string? value) => Number = value ?? string.Empty;
        public void UpdateCustomPrompt(string? value) => CustomPrompt = value ?? string.Empty;

        public void SelectColor(string? color)
        {
            // Null becomes an empty string, which clears the choice. The stored value is logged
            // and subscribers are notified.
            SelectedColor = color ?? string.Empty;
            _telemetry.Log("prompt_form_color_selected", ("selected_color", SelectedColor));
            NotifyStateChanged();
        }

        public void SelectScene(string? scene)
        {
            SelectedScene = scene ?? string.Empty;
            _telemetry.Log("prompt_form_scene_selected", ("selected_scene", SelectedScene));
            NotifyStateChanged();
        }

        public void SelectWeather(string? weather)
        {
            SelectedWeather = weather ?? string.Empty;
            _telemetry.Log("prompt_form_weather_selected", ("selected_weather", SelectedWeather));
            NotifyStateChanged();
        }

        public void ToggleInterest(string? interest)
        {
            // Null or empty input is ignored with no log or notification.
            if (string.IsNullOrEmpty(interest)) return;
            // Remove returns false when the item is absent, which triggers the Add, so one call
            // toggles membership. For example, with {"Cars"}, toggling "Cars" leaves an empty set
            // with count 0, and toggling "Music" gives a count of 2.
            if (!SelectedInterests.Remove(interest))
                SelectedInterests.Add(interest);
            _telemetry.Log("prompt_form_interest_toggled", ("interest", interest), ("selected_interest_count", SelectedInterests.Count));
            NotifyStateChanged();
        }

        public string LocalizeOption(string? raw)
        {
            if (string.IsNullOrEmpty(raw)) return string.Empty;
            var localized = _l10n[raw];
            // Falls back to the raw key when the lookup is empty or returns the key itself. For
            // example, "Beach" with no translation stays "Beach".
            return !string.IsNullOrEmpty(localized) && localized != raw ? localized : raw;
        }

        // ── Actions ────────────────────────────────────────────────────

        public void Submit()
        {
            _telemetry.Event("prompt_form_submitted");
            // For name, number and custom prompt only their presence is logged, not their text.
            // Choices are logged as values.
            _telemetry.Log("prompt_form_submitted",
                ("has_name", !string.IsNullOrEmpty(Name)),
                ("has_number", !string.IsNullOrEmpty(Number)),
                ("has_custom_prompt", !string.IsNullOrEmpty(CustomPrompt)),
                ("selected_color", SelectedColor ?? ""),
                ("selected_scene", SelectedScene ?? ""),
                ("selected_weather", SelectedWeather ?? ""),
                ("selected_interest_count", SelectedInterests.Count));
            var parameters = new InteractivePromptParameters
            {
                Name = Name,
                Number = Number,
                Color = SelectedColor,
                Interest = string.Join(", ", SelectedInterests),
                Scene = SelectedScene,
                Weather = SelectedWeather,
                CustomPrompt = CustomPrompt
            };

            _sessionManagerService.SetInteractivePromptForm(parameters);
        }

        public void Skip()
        {
            _telemetry.Event("prompt_form_skipped");
            _telemetry.Log("prompt_form_skipped",
                ("selected_interest_count", SelectedInterests.Count),
                ("has_custom_prompt", !string.IsNullOrEmpty(CustomPrompt)));
            // Skip → boş parameters ile devam et
            _sessionManagerService.SetInteractivePromptForm(new InteractivePromptParameters());
        }

        public void GoBack()
        {
            _telemetry.Event("prompt_form_back");
            _telemetry.Log("prompt_form_back");
            // Going back clears the session with a UI update rather than just leaving the form.
            _sessionManagerService.ClearSession(updateUi: true);
        }

        private void NotifyStateChanged() => StateChanged?.Invoke();

        /// <summary>
        /// Unsubscribes all four handlers attached in the constructor. If any one is missing, that
        /// event would keep calling into a disposed view model.
        /// </summary>
        public void Dispose()
        {
            _settingsService.AnyValueChanged -= OnSettingsChanged;
            _l10n.CultureChanged -= OnL10nCultureChanged;
            _sessionManagerService.SessionCreated -= OnSessionStateReset;
            _sessionManagerService.SessionEffectSelected -= OnSessionStateReset;
        }
    }

    /// <summary>UI model of a single survey form field.</summary>
    public class SurveyUiField
    {
        public string Label { get; set; } = string.Empty;
        /// <summary>
        /// The default "text" counts as a text field and renders as a plain text input.
        /// </summary>
        public string FieldType { get; set; } = "text";
        public int Idx { get; set; }
        public bool IsRequired { get; set; }
        public List<string> Choices { get; set; } = new();
        public string Value { get; set; } = string.Empty;
        /// <summary>
        /// Used only by choice fields, while Value holds the input of text fields.
        /// </summary>
        public HashSet<string> SelectedChoices { get; set; } = new();
        public bool HasError { get; set; }
        public string? ErrorMessage { get; set; }

        public bool IsTextField =>
            FieldType is "name" or "email" or "phone" or "text";

        /// <summary>
        /// "multiple" is a choice field but not single-select, so it permits several selections.
        /// </summary>
        public bool IsChoiceField =>
            FieldType is "options" or "multiple";

        public bool IsSingleSelect =>
            FieldType == "options";

        /// <summary>
        /// Only email and phone get special input types. "name", "text" and any unknown type render
        /// as "text".
        /// </summary>
        public string InputType => FieldType switch
        {
            "email" => "email",
            "phone" => "tel",
            _ => "text"
        };

        /// <summary>
        /// For phone fields, a short JS snippet that blocks typed or pasted text other than
        /// digits and + ( ) - space. Null for all other field types.
        /// </summary>
        public string? InputFilterScript => FieldType == "phone"
            ? "const d=event.data??(event.dataTransfer?event.dataTransfer.getData('text'):'');" +
              "if(d)if(!/^[0-9+() -]+$/.test(d))event.preventDefault();"
            : null;
    }
}
