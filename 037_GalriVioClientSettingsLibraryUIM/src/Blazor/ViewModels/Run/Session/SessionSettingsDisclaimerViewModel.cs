/*
 * Exposes the live-session disclaimer switch, title and body text as bindable properties backed by
 * the settings service. LoadSettings reads the three stored values and substitutes localized
 * placeholders when the title or text is empty. The base class calls it again on an external
 * refresh. Each setter updates its field, writes through Save and logs a telemetry event.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.AppInformationLibrary.Interfaces;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Run.Session;

/// <summary>
/// Disclaimer/terms-of-service popup settings for live sessions.
/// </summary>
public class SessionSettingsDisclaimerViewModel : SettingsViewModelBase
{
    private readonly ISettingsService _settingsService;
    private readonly SettingsL10n _l10n;
    private readonly IAppTelemetry _telemetry;

    private bool _disclaimerEnabled;
    private string _disclaimerTitle = string.Empty;
    private string _disclaimerText = string.Empty;

    /// <summary>Resource key for the textarea placeholder used when the
    /// DisclaimerText setting is empty.</summary>
    public string TextPlaceholderKey { get; set; } = "DisclaimerTextPlaceholderGeneric";

    /// <summary>
    /// Each key is used both for reading in LoadSettings and for writing in the matching setter.
    /// </summary>
    const string KeyDisclaimer      = "Disclaimer";
    const string KeyDisclaimerTitle = "DisclaimerTitle";
    const string KeyDisclaimerText  = "DisclaimerText";

    public SessionSettingsDisclaimerViewModel(ISettingsService settingsService, SettingsL10n l10n, IAppTelemetry telemetry) : base(settingsService)
    {
        _settingsService = settingsService;
        _l10n = l10n;
        _telemetry = telemetry;
    }

    protected override void ReloadSettings() => LoadSettings();

    /// <summary>Optional .resx value used when the DisclaimerText setting is empty.</summary>
    public string? TextResource { get; set; }

    public void LoadSettings()
    {
        try
        {
            _disclaimerEnabled = _settingsService.GetValue<bool?>(KeyDisclaimer) ?? false;

            var rawTitle = _settingsService.GetValue<string?>(KeyDisclaimerTitle);
            // A missing or empty title falls back to the localized placeholder, so the getter
            // returns placeholder text rather than an empty string.
            _disclaimerTitle = string.IsNullOrEmpty(rawTitle) ? _l10n["DisclaimerTitlePlaceholder"] : rawTitle;

            var rawText = _settingsService.GetValue<string?>(KeyDisclaimerText);
            // Empty text becomes the localized placeholder wrapped in a paragraph tag.
            // TextPlaceholderKey and TextResource are read only here, so they must be set before
            // LoadSettings runs to take effect.
            _disclaimerText = string.IsNullOrEmpty(rawText)
                ? $"<p>{_l10n.Text(TextPlaceholderKey, TextResource)}</p>"
                : rawText;

            OnPropertyChanged(string.Empty);
        }
        catch { }
    }

    public bool DisclaimerEnabled
    {
        get => _disclaimerEnabled;
        set
        {
            SetProperty(ref _disclaimerEnabled, value);
            Save(KeyDisclaimer, value);
            _telemetry.Log("session_disclaimer_enabled_toggled", ("enabled", value));
        }
    }

    public string DisclaimerTitle
    {
        get => _disclaimerTitle;
        set
        {
            SetProperty(ref _disclaimerTitle, value);
            Save(KeyDisclaimerTitle, value);
            // Only whether a title is present and its length are logged, not the title itself; a
            // null value logs false and 0.
            _telemetry.Log("session_disclaimer_title_changed",
                ("has_value",    !string.IsNullOrEmpty(value)),
                ("length",       value?.Length ?? 0)
            );
        }
    }

    public string DisclaimerText
    {
        get => _disclaimerText;
        set
        {
            SetProperty(ref _disclaimerText, value);
            Save(KeyDisclaimerText, value);
            _telemetry.Log("session_disclaimer_text_changed",
                ("has_value", !string.IsNullOrEmpty(value)),
                ("length",    value?.Length ?? 0)
            );
        }
    }

    private void Save<T>(string key, T value)
    {
        // Any exception from the call is caught and discarded, so the field keeps its new value
        // even if the write fails.
        try { _settingsService.SaveSettingAsync(key, value); } catch { }
    }
}
