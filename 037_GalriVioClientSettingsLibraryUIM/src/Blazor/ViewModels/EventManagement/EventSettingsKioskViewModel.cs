/*
 * Keeps the kiosk settings for an event: whether the session timeout is on, the timeout in seconds
 * (held as text), and a limit on credits. It also holds the feedback state for PIN entry.
 * LoadSettings reads the stored values into the backing fields, and each property setter writes
 * its value back through Save. Two of the setters also log a telemetry event. ValidatePin is
 * separate from storage: it turns the length of the PIN into helper text, a CSS class and an error
 * flag for the view.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.EventManagement;

public class EventSettingsKioskViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
{
    private readonly ISettingsService _settingsService;
    private readonly IAppTelemetry _telemetry;

    /// <summary>
    /// The defaults are used until LoadSettings replaces them; "300" stays if no non-empty value is
    /// stored.
    /// </summary>
    private bool _sessionTimeoutEnabled = true;
    private string _sessionTimeoutSeconds = "300";
    private int _maxCreditsLimit;
    private string _pinHelperText = "";
    private string _pinHelperCssClass = "";
    private bool _pinHasError;

    public EventSettingsKioskViewModel(
        ISettingsService settingsService,
        IAppTelemetry telemetry)
    {
        _settingsService = settingsService;
        _telemetry = telemetry;
    }

    public void LoadSettings()
    {
        // Any exception while reading is swallowed, so the fields read before the failure keep
        // their new values and the rest keep their defaults; no change notification is raised
        // then.
        try
        {
            // A missing or null setting counts as enabled.
            _sessionTimeoutEnabled = _settingsService.GetValue<bool?>("SessionTimeoutEnabled") ?? true;

            var timeInSeconds = _settingsService.GetValue<string>("TimeInSeconds");
            if (!string.IsNullOrEmpty(timeInSeconds))
            {
                _sessionTimeoutSeconds = timeInSeconds;
            }

            var maxCredits = _settingsService.GetValue<int?>("MaxCreditsLimit");
            // With no stored limit the field keeps its current value, which is 0 on a fresh
            // instance.
            if (maxCredits.HasValue)
            {
                _maxCreditsLimit = maxCredits.Value;
            }

            // An empty property name tells ObservableObject listeners that every property may have
            // changed, so one call refreshes all bindings.
            OnPropertyChanged(string.Empty);
        }
        catch
        {
        }
    }

    public bool SessionTimeoutEnabled
    {
        get => _sessionTimeoutEnabled;
        set
        {
            // The result of SetProperty is ignored, so assigning the same value still saves it.
            SetProperty(ref _sessionTimeoutEnabled, value);
            Save("SessionTimeoutEnabled", value);
        }
    }

    public string SessionTimeoutSeconds
    {
        get => _sessionTimeoutSeconds;
        set
        {
            SetProperty(ref _sessionTimeoutSeconds, value);
            Save("TimeInSeconds", value);
            // A null value is logged as an empty string, and the current enabled flag is sent with
            // it.
            _telemetry.Log("session_timeout_seconds_changed", ("timeout_seconds", value ?? ""), ("session_timeout_enabled", SessionTimeoutEnabled));
        }
    }

    public int MaxCreditsLimit
    {
        get => _maxCreditsLimit;
        set
        {
            SetProperty(ref _maxCreditsLimit, value);
            Save("MaxCreditsLimit", value);
            _telemetry.Log("session_max_credits_changed", ("max_credits_limit", value));
        }
    }

    // ── Settings helper
    private void Save<T>(string key, T value)
    {
        // The save is started but not awaited, so the setter returns before the value is
        // persisted; the catch only sees exceptions thrown before the call returns.
        try { _settingsService.SaveSettingAsync(key, value); }
        catch { }
    }

    // ── PIN group ─────────────────────────────────────────────────────────────
    public string PinHelperText
    {
        get => _pinHelperText;
        set => SetProperty(ref _pinHelperText, value);
    }

    public string PinHelperCssClass
    {
        get => _pinHelperCssClass;
        set => SetProperty(ref _pinHelperCssClass, value);
    }

    public bool PinHasError
    {
        get => _pinHasError;
        set => SetProperty(ref _pinHasError, value);
    }

    /// <summary>
    /// Validates the PIN value and updates the helper text / error state.
    /// </summary>
    public void ValidatePin(string? value)
    {
        // A null PIN counts as zero characters.
        var charCount = value?.Length ?? 0;

        if (charCount == 0)
        {
            PinHelperText = "PinCharactersRequired";
            PinHelperCssClass = "";
            PinHasError = false;
            return;
        }

        // For example, "12" gives the text "2/4", the class "error" and PinHasError true.
        if (charCount < 4)
        {
            PinHelperText = $"{charCount}/4";
            PinHelperCssClass = "error";
            PinHasError = true;
            return;
        }

        // Four or more characters count as a complete PIN.
        PinHelperText = "PinSet";
        PinHelperCssClass = "success";
        PinHasError = false;
    }
}
