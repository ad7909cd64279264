/*
 * Holds the main live-session options as bindable properties over the settings service: countdown,
 * session timeout, credit limit, video length, slow-motion range, output codec and quality, and
 * auto-confirm timeout. LoadSettings copies stored values into backing fields, and the base class
 * reruns it on an external refresh. Setters write through Save, and most also log telemetry. The
 * video length and slow-motion setters clamp each other so the slow range stays inside the video.
 * A subscription to AnyValueChanged, removed in Dispose, re-raises properties that other view
 * models may write.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.AppInformationLibrary.Interfaces;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Run.Session;

/// <summary>
/// Main session settings: countdown, credits, video duration.
/// </summary>
public class SessionSettingsMainViewModel : SettingsViewModelBase
{
    private readonly ISettingsService _settingsService;
    private readonly IAppTelemetry _telemetry;

    /// <summary>
    /// These initializers are the values shown until a stored value is found. LoadSettings leaves a
    /// field unchanged when its key is missing, except for the timeout switch and the slow-motion
    /// fields, which fall back to fixed defaults.
    /// </summary>
    private int    _countdownValue = 5;
    private int    _maxCreditsLimit;
    private bool   _sessionTimeoutEnabled = true;
    private string _sessionTimeoutSeconds = "300";
    private int    _videoDuration = 5;
    private bool   _slowMotionActive;
    private double _slowStart;
    private double _slowEnd;
    private string _outputCodec = "h264";
    private string _outputQualityProfile = "low";
    private int    _autoConfirmTimeout = 30;

    public SessionSettingsMainViewModel(ISettingsService settingsService, IAppTelemetry telemetry) : base(settingsService)
    {
        _settingsService  = settingsService;
        _telemetry = telemetry;
        // Other view models may save some of these settings directly; react to
        // those changes so the bound UI stays current.
        _settingsService.AnyValueChanged += OnAnyValueChanged;
    }

    /// <summary>
    /// MicroSiteUploadOriginalsEnabled and AutoTriggerEnabled have no backing field and read the
    /// service on every get, so raising the change is enough for bindings to show the new value.
    /// </summary>
    private void OnAnyValueChanged(object? sender, SettingValueChangedEventArgs e)
    {
        if (e.Key == "MicroSiteUploadOriginals")
        {
            OnPropertyChanged(nameof(MicroSiteUploadOriginalsEnabled));
            return;
        }

        if (e.Key == "AutoTrigger")
        {
            OnPropertyChanged(nameof(AutoTriggerEnabled));
            return;
        }

        // Reload the backing field so the UI rebinds to the value just written;
        // no Save back.
        if (e.Key == "AutoConfirmTimeout")
        {
            // Unlike LoadSettings, a missing value here resets the field to 30 instead of keeping
            // the previous value.
            _autoConfirmTimeout = _settingsService.GetValue<int?>("AutoConfirmTimeout") ?? 30;
            OnPropertyChanged(nameof(AutoConfirmTimeout));
        }
    }

    /// <summary>Mirrors the "MicroSiteUploadOriginals" setting. Default true.</summary>
    public bool MicroSiteUploadOriginalsEnabled =>
        _settingsService.GetValue<bool?>("MicroSiteUploadOriginals") ?? true;

    /// <summary>
    /// Mirrors the "AutoTrigger" setting. Default false.
    /// </summary>
    public bool AutoTriggerEnabled =>
        _settingsService.GetValue<bool?>("AutoTrigger") ?? false;

    protected override void ReloadSettings() => LoadSettings();

    public override void Dispose()
    {
        base.Dispose();
        // Detaches the handler added in the constructor, so the settings service stops holding
        // this instance and raising its properties after disposal.
        _settingsService.AnyValueChanged -= OnAnyValueChanged;
    }

    public void LoadSettings()
    {
        // If any read throws, fields assigned before it keep their new values, later ones keep
        // their old values, and no change notification is raised.
        try
        {
            var cdDouble = _settingsService.GetValue<int?>("CountdownTimerSec");
            if (cdDouble is not null) _countdownValue = cdDouble.Value;

            var stEnabled = _settingsService.GetValue<bool?>("SessionTimeoutEnabled");
            _sessionTimeoutEnabled = stEnabled ?? true;

            var stSec = _settingsService.GetValue<string?>("TimeInSeconds");
            if (!string.IsNullOrEmpty(stSec)) _sessionTimeoutSeconds = stSec;

            var mcDouble = _settingsService.GetValue<int?>("MaxCreditsLimit");
            if (mcDouble is not null) _maxCreditsLimit = mcDouble.Value;

            var vidDouble = _settingsService.GetValue<int?>("VideoDuration");
            // A zero or negative stored duration is ignored, which leaves the previous value (5 on
            // the first load). The duration must be read before the slow-motion end, because the
            // end defaults to it.
            if (vidDouble is not null && vidDouble.Value > 0) _videoDuration = vidDouble.Value;

            _slowMotionActive = _settingsService.GetValue<bool?>("VideoSlowMotionActive") ?? false;
            _slowStart        = _settingsService.GetValue<double?>("VideoSlowMotionStart") ?? 0;
            _slowEnd          = _settingsService.GetValue<double?>("VideoSlowMotionEnd")   ?? _videoDuration;
            // A reversed stored range is swapped rather than rejected: start 8 and end 3 load as 3
            // to 8.
            if (_slowEnd < _slowStart) { var t = _slowEnd; _slowEnd = _slowStart; _slowStart = t; }

            string? oc = _settingsService.GetValue<string?>("OutputCodec");
            if (!string.IsNullOrEmpty(oc)) _outputCodec = oc;

            string? op = _settingsService.GetValue<string?>("OutputQualityProfile");
            if (!string.IsNullOrEmpty(op)) _outputQualityProfile = op;

            var act = _settingsService.GetValue<int?>("AutoConfirmTimeout");
            if (act is not null) _autoConfirmTimeout = act.Value;

            OnPropertyChanged(string.Empty);
        }
        catch { }
    }

    public int CountdownValue
    {
        get => _countdownValue;
        set
        {
            // The result of SetProperty is not checked, so assigning the same value still saves
            // and logs; the other setters behave the same way.
            SetProperty(ref _countdownValue, value);
            Save("CountdownTimerSec", value);
            _telemetry.Log("session_countdown_timer_changed", ("countdown_seconds", value));
        }
    }

    public bool SessionTimeoutEnabled
    {
        get => _sessionTimeoutEnabled;
        set { SetProperty(ref _sessionTimeoutEnabled, value); Save("SessionTimeoutEnabled", value); }
    }

    public string SessionTimeoutSeconds
    {
        get => _sessionTimeoutSeconds;
        set
        {
            SetProperty(ref _sessionTimeoutSeconds, value);
            Save("TimeInSeconds", value);
            // Timeout seconds stay a string throughout and are stored under the TimeInSeconds key.
            // A null value is logged as an empty string.
            _telemetry.Log("session_timeout_seconds_changed",
                ("timeout_seconds",           value ?? ""),
                ("session_timeout_enabled",   SessionTimeoutEnabled)
            );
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

    public int VideoDuration
    {
        get => _videoDuration;
        set
        {
            SetProperty(ref _videoDuration, value);
            Save("VideoDuration", value);
            _telemetry.Log("session_video_duration_changed",
                ("video_duration",      value),
                ("slow_motion_active",  _slowMotionActive)
            );
            // After the video is shortened, the slow range is pulled back through the SlowEnd and
            // SlowStart setters, so both values are saved too. Example: with a range of 7 to 9 and
            // a new duration of 5, SlowEnd first raises 5 to the start of 7 and then caps it at 5.
            // The start of 7 now exceeds the end of 5, so SlowStart becomes 5, which leaves a
            // range of 5 to 5.
            if (_slowEnd > value) SlowEnd = value;
            if (_slowStart > _slowEnd) SlowStart = _slowEnd;
        }
    }

    // ── Slow motion ───────────────────────────────────────────────────────
    // Start/End are saved on change; the range is clamped to the video length.
    public bool SlowMotionActive
    {
        get => _slowMotionActive;
        set { SetProperty(ref _slowMotionActive, value); }
    }

    public double SlowStart
    {
        get => _slowStart;
        set
        {
            // The start is capped at the current end, so set SlowEnd first when moving both bounds
            // upward. For example, with a range of 2 to 4, setting the start to 6 stores 4.
            if (value > _slowEnd) value = _slowEnd;
            SetProperty(ref _slowStart, value);
            Save("VideoSlowMotionStart", value);
        }
    }

    public double SlowEnd
    {
        get => _slowEnd;
        set
        {
            // The end is first raised to at least the start and then capped at the video length,
            // so the cap wins when the start lies past the video end.
            if (value < _slowStart) value = _slowStart;
            if (value > _videoDuration) value = _videoDuration;
            SetProperty(ref _slowEnd, value);
            Save("VideoSlowMotionEnd", value);
        }
    }

    // ── Output codec / quality ─────────────────────────────────────────────
    static bool? _isHevcAvailable;

    public string OutputCodec
    {
        get => _outputCodec;
        set
        {
            // Any value other than the exact lowercase "hevc", such as "HEVC" or null, is stored
            // as "h264".
            var normalized = value == "hevc" ? "hevc" : "h264";
            SetProperty(ref _outputCodec, normalized);
            Save("OutputCodec", normalized);
            _telemetry.Log("session_output_codec_changed",
                ("codec",                    normalized),
                ("is_hevc_available",        IsHevcAvailable),
                ("output_quality_profile",   _outputQualityProfile)
            );
        }
    }

    public string OutputQualityProfile
    {
        get => _outputQualityProfile;
        set
        {
            // Only the exact "high" is kept; every other value, including null, is stored as
            // "low".
            var normalized = value == "high" ? "high" : "low";
            SetProperty(ref _outputQualityProfile, normalized);
            Save("OutputQualityProfile", normalized);
            _telemetry.Log("session_output_quality_changed",
                ("quality_profile", normalized),
                ("codec",           _outputCodec)
            );
        }
    }

    public int AutoConfirmTimeout
    {
        get => _autoConfirmTimeout;
        set
        {
            SetProperty(ref _autoConfirmTimeout, value);
            Save("AutoConfirmTimeout", value);
            // A timeout of zero or less is reported as off, and AutoTriggerEnabled is read from
            // the service when the event is logged.
            _telemetry.Log("session_auto_confirm_timeout_changed",
                ("auto_confirm_timeout",  value),
                ("is_off",                value <= 0),
                ("auto_trigger_enabled",  AutoTriggerEnabled)
            );
        }
    }

    public bool IsHevcAvailable
    {
        get
        {
            if (_isHevcAvailable.HasValue) return _isHevcAvailable.Value;
            _isHevcAvailable = true;
            return true;
        }
    }

    private void Save<T>(string key, T value)
    {
        // Exceptions from the call are swallowed, so the field keeps its new value even if the
        // write fails.
        try { _settingsService.SaveSettingAsync(key, value); } catch { }
    }
}
