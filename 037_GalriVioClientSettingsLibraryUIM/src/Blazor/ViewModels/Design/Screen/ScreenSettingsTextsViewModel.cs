/*
 * Backs the booth language choice and the custom-texts toggle on the screen texts tab. It keeps
 * ContentL10n's language in step with the ClientLanguage setting. Whenever the content language
 * changes outside LoadSettings, it asks GuestTextHub to apply the new language's default guest
 * texts. LoadSettings raises _suppressResetOnLanguageChange so that restoring the saved language
 * does not overwrite existing texts. The constructor subscribes to LanguageChanged, and Dispose
 * unsubscribes.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Design.Screen;

public class ScreenSettingsTextsViewModel : SettingsViewModelBase
{
    private readonly ISettingsService _settingsService;
    private readonly ContentL10n _contentL10n;
    private readonly GuestTextHub _hub;
    private readonly IAppTelemetry _telemetry;
    /// <summary>
    /// True only while LoadSettings runs; it stops OnContentLanguageChanged from resetting the
    /// texts.
    /// </summary>
    private bool _suppressResetOnLanguageChange;

    public ScreenSettingsTextsViewModel(
        ISettingsService settingsService,
        ContentL10n contentL10n,
        GuestTextHub hub,
        IAppTelemetry telemetry) : base(settingsService)
    {
        _settingsService = settingsService;
        _contentL10n = contentL10n;
        _hub = hub;
        _telemetry = telemetry;
        _contentL10n.LanguageChanged += OnContentLanguageChanged;
    }

    protected override void ReloadSettings() => LoadSettings();

    // Reflects the active booth language for the Language dropdown.
    private string _clientLanguage = "en";

    public void LoadSettings()
    {
        try
        {
            // Raised before SetLanguage, which can trigger LanguageChanged; the finally block
            // lowers it even if loading throws.
            _suppressResetOnLanguageChange = true;
            var saved = _settingsService.GetValue<string>("ClientLanguage");
            // A missing or whitespace-only saved value falls back to the detected default
            // language.
            _clientLanguage = !string.IsNullOrWhiteSpace(saved) ? saved : GuestTextHub.DetectDefaultLanguage();
            // Assigned to the field so that loading does not save the value back.
            _customTextsEnabled = _settingsService.GetValue<bool?>("ScreenText") ?? false;
            _contentL10n.SetLanguage(_clientLanguage);
            OnPropertyChanged(string.Empty);
        }
        catch { }
        finally
        {
            _suppressResetOnLanguageChange = false;
        }
    }

    /// <summary>Booth language code (`en`, `tr`), saved under `ClientLanguage`.</summary>
    public string ClientLanguage
    {
        get => _clientLanguage;
        set
        {
            // Only a real change saves, switches the content language (which, through the event,
            // resets the texts to that language's defaults) and logs; a null value is logged as
            // "".
            if (SetProperty(ref _clientLanguage, value))
            {
                Save("ClientLanguage", value);
                _contentL10n.SetLanguage(value);
                _telemetry.Log("screen_design_booth_language_changed", ("language", value ?? ""));
            }
        }
    }

    /// <summary>Enables custom guest texts.</summary>
    private bool _customTextsEnabled;
    public bool CustomTextsEnabled
    {
        get => _customTextsEnabled;
        set
        {
            // Saves only when the value actually changes; loading sets the field directly instead.
            if (SetProperty(ref _customTextsEnabled, value))
                Save("ScreenText", value);
        }
    }

    /// <summary>Default text for a setting in the active display language.</summary>
    public string DefaultFor(string settingKey) => _hub.GetDefault(settingKey, _contentL10n.Culture);

    /// <summary>
    /// Ignores only synchronous exceptions; the save task is discarded unobserved.
    /// </summary>
    private void Save<T>(string key, T value)
    {
        _telemetry?.Log("setting_changed", ("setting_key", key));
        try { _settingsService.SaveSettingAsync(key, value); } catch { }
    }

    /// <summary>
    /// Applies the guest text defaults for the active display language.
    /// </summary>
    private void ResetAllTextsToCurrentLanguageDefaults()
    {
        // The returned task is discarded, so the defaults are applied in the background and any
        // failure goes unobserved here.
        _ = _hub.ApplyLanguageDefaultsAsync(_contentL10n.CurrentLanguageCode);
    }

    // Called whenever the app's content language changes.
    private void OnContentLanguageChanged()
    {
        if (!_suppressResetOnLanguageChange)
            ResetAllTextsToCurrentLanguageDefaults();
        // Notifies every property so that texts bound through DefaultFor re-render in the new
        // culture.
        OnPropertyChanged(string.Empty);
    }

    /// <summary>
    /// Detaches from ContentL10n so language changes no longer reach this instance.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        _contentL10n.LanguageChanged -= OnContentLanguageChanged;
    }
}
