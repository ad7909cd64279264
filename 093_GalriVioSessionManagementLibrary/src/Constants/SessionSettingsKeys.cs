using GalriVio.BaseClassLibrary.Core.Settings;

namespace GalriVio.SessionManagementLibrary.Core.Constants;

/// <summary>
/// Canonical wire keys for the per-event session settings carried by
/// <see cref="EventSettingsDtoModel"/>. Values still round-trip as
/// <c>string</c> / <c>uint</c> / <c>bool</c> on the wire — see the
/// <c>SettingsApiContractTests</c> in the api repo for the contract.
/// </summary>
public static class SessionSettingsKeys
{
    /// <summary>
    /// These first keys carry no EventSetting metadata, so this file gives them no default, group
    /// or range. Each value is the stored wire key and equals its constant name, so changing a
    /// value orphans settings already saved under it.
    /// </summary>
    public const string CaptureLeadTiming = "CaptureLeadTiming";
    public const string CaptureLeads = "CaptureLeads";
    /// <summary>
    /// The resolved value of this key is the canonical disclaimer wording. The session row's
    /// DisclamerExist only snapshots whether a disclaimer was configured.
    /// </summary>
    public const string Disclaimer = "Disclaimer";
    public const string DisclaimerText = "DisclaimerText";
    public const string DisclaimerTitle = "DisclaimerTitle";

    /// <summary>Microsite display name (CMS-owned) — NOT the standalone media root folder
    /// (<see cref="SaveDirectory"/>). Follows the event rename across saves; empty/absent
    /// reads as the same missing-title sentinel the microsite always ships. Canonical home of the
    /// V4 "EventName" concept (the <c>PopularName</c> column was renamed in an api
    /// migration); the legacy wire key is kept for environments whose CMS last wrote the
    /// pre-rename spelling.</summary>
    public const string LeadCaptureTitle = "LeadCaptureTitle";

    public const string MaxCreditsLimit = "MaxCreditsLimit";
    public const string MicroSiteUploadOriginals = "MicroSiteUploadOriginals";
    public const string PinCode = "PinCode";

    /// <summary>Standalone (filesystem) media root folder — that browser's click-to-favorite
    /// namespace. NOT optional: the device validates, auto-provisions and falls back on it.</summary>
    public const string SaveDirectory = "SaveDirectory";
    public const string SurveyFormData = "SurveyFormData";
    public const string SurveySubtitle = "SurveySubtitle";
    /// <summary>
    /// This is a distinct wire key from TimeOutSeconds below, and this file does not derive either
    /// one from the other.
    /// </summary>
    public const string SessionTimeoutEnabled = "SessionTimeoutEnabled";
    public const string TimeInSeconds = "TimeInSeconds";
    /// <summary>
    /// Settings travel as string, uint or bool, while the session row's VideoDuration is a
    /// TimeSpan, so the two values are not stored in the same form.
    /// </summary>
    public const string VideoDuration = "VideoDuration";

    // Session schema — single source of truth for this area; emitted in the
    // platform event-settings contract (api settings.json) which the manager and
    // runtime DLLs both read, so registering here propagates everywhere. Required
    // so the manager renders every one of these on its Session tab even when the
    // event's stored settings predate the key (the grid backfills with Default).
    // MicroSiteSelectButtonName / MicroSiteUploadButtonName stay code-only: their
    // defaults are localized per culture (so they cannot be one platform default)
    // and a partner override is module-global, not per-event — see DefaultSettings.

    /// <summary>Background image on the guest's "leave your mailing info" screen (standalone
    /// filesystem; microsite's 1080x1920 composite uses its own fixed background). One of
    /// <c>welcomebackground.png</c>, <c>welcomebackground2.png</c>,
    /// <c>welcomebackgroundcustom.png</c>. Required like the welcome/consent screens' own
    /// theme selectors, for row parity with legacy <c>proc_sessionsettings</c>.</summary>
    [EventSetting(SettingValueType.String, Default = "welcomebackground.png")]
    public const string DisclaimerScreenBackground = "DisclaimerScreenBackground";

    // ---- migrated additions (5.38.0.0, api mirror) —
    // previously legacy-only, now microsite-editable platform settings.

    /// <summary>Seconds of inactivity before the session snaps back to the welcome screen
    /// (legacy <c>proc_sessionsettings.TimeOutSeconds</c>, default 40; server stores NULL
    /// when 0 = timeout disabled). Standalone's own TimeOut_ready config may override
    /// this per browser. Standalone-read.</summary>
    [EventSetting(SettingValueType.Number, ApiEditable = true, Group = "Session",
        Min = 0, Description = "Seconds of inactivity before the session returns to the welcome screen.")]
    public const string TimeOutSeconds = "TimeOutSeconds";

    /// <summary>When <c>true</c>, the session page navigates straight to the microsite's shared
    /// event page once the guest reaches the end of the session, instead of resetting to its
    /// attract/splash screen. The URL is built from the configured microsite address —
    /// see <see cref="Models.DomainInfo.ActivationShareAddress"/> for the default host.
    /// Applies to every session (no transformers required). Microsite-read complement: the
    /// standalone fallback deliberately does NOT drive its end-of-session reset (it always
    /// resets to splash for the next visitor).</summary>
    [EventSetting(SettingValueType.Bool, ApiEditable = true, Group = "Microsite", Default = "true",
        Description = "Open the shared event page on the guest microsite after a session.")]
    public const string MicroSiteNavigateCommonCapture = "MicroSiteNavigateCommonCapture";
}
