/*
 * Runs a step-by-step UI tour. The steps come from the options or the built-in list, and each time
 * they are read they are cut down to routes that exist here and renumbered. Start, Next, Back,
 * GoTo and Complete move a shared index through those steps and log each move to telemetry. A
 * new-user sign-up sets a pending flag, which lets MaybeStart begin the tour on its own. On the
 * event-creation step, a change of current event moves the tour to the first configure step, and
 * Next there with no events jumps to the final step. Every state change raises StateChanged,
 * through the UI dispatcher when one is given and needed.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

/// <summary>Where or how a tour step stands relative to the live UI.</summary>
public sealed record OnboardingStep(
    int Index,
    OnboardingPhase Phase,
    string Route,
    string? AnchorSelector,
    string TitleKey,
    string BodyKey,
    string? MobileNavSelector = null,
    bool IsLanguagePicker = false,
    bool IsWelcomeIntro = false,
    bool RequiresAction = false);

public class OnboardingService
{
    private readonly IReadOnlyList<OnboardingStep> _rawSteps;
    /// <summary>
    /// Case-insensitive ids of the registered event settings tabs, which IsRouteAvailable checks a
    /// step's "?tab=" value against.
    /// </summary>
    private readonly HashSet<string> _tabIds;
    private readonly bool _enabled;
    private readonly EventManagementService _eventManagementService;
    private readonly IAuthService _authService;
    private readonly IAppTelemetry _telemetry;
    /// <summary>
    /// Position in the filtered, renumbered Steps list, not in _rawSteps.
    /// </summary>
    private int _index;
    /// <summary>
    /// Set only by MaybeStart and reset by Start, so the start is logged as "newuser" instead of
    /// "manual".
    /// </summary>
    private bool _startFromServer;
    /// <summary>
    /// Set on sign-up and cleared by Complete; MaybeStart does nothing without it, so a finished or
    /// skipped tour does not restart itself.
    /// </summary>
    private bool _newUserPending;
    public event Action? StateChanged;
    private static readonly HashSet<string> ShellRoutes =
        new(StringComparer.OrdinalIgnoreCase) { "dashboard", "events" };
    private static readonly HashSet<string> ShellEventSettingsTabs =
        new(StringComparer.OrdinalIgnoreCase) { "main", "kiosk" };
    /// <summary>
    /// Both indexes are worked out again from Steps on each read and are -1 when no step matches;
    /// with all built-in steps kept they are 3 and 4.
    /// </summary>
    private int _eventsStepIndex => FindFlowIndexes(Steps).selectIndex;
    private int _configureStartIndex => FindFlowIndexes(Steps).configureIndex;
    public bool IsActive { get; private set; }
    /// <summary>
    /// Rebuilt on every access, so Index always equals position. For example, if the camera tab is
    /// not registered, built-in steps 7 and 8 drop out and screen design becomes Index 7.
    /// </summary>
    public IReadOnlyList<OnboardingStep> Steps =>
        Normalize(_rawSteps.Where(st => st != null && IsRouteAvailable(st.Route, _tabIds)));
    /// <summary>False when the feature flag is off or there are no steps to show.</summary>
    public bool IsEnabled => _enabled && Steps.Count > 0;
    public string? TextResource { get; }
    public bool HasCurrentEvent => _eventManagementService.CurrentEvent != null;

    /// <summary>
    /// Start runs only when IsEnabled, which needs at least one step, so Current has an entry while
    /// the tour is active.
    /// </summary>
    public OnboardingStep Current => Steps[_index];
    public bool IsFirstStep => _index == 0;
    public bool IsLastStep => _index == Steps.Count - 1;
    public int StepNumber => _index + 1;
    public int TotalSteps => Steps.Count;
    public OnboardingService(
        EventManagementService eventManagementService,
        IAuthService authService,
        IAppTelemetry telemetry,
        OnboardingOptions? options = null,
        IEnumerable<EventSettingsTabInfo>? eventSettingsTabs = null,
        IUiDispatcher? uiDispatcher = null)
    {
        _ui = uiDispatcher;
        _eventManagementService = eventManagementService;
        _authService = authService;
        _telemetry = telemetry;
        options ??= new OnboardingOptions();
        _enabled = options.Enabled;
        TextResource = options.TextResource;
        // With no tabs passed the set is empty, and only the shell tabs "main" and "kiosk" pass
        // the tab check.
        _tabIds = new HashSet<string>(
            (eventSettingsTabs ?? Enumerable.Empty<EventSettingsTabInfo>()).Select(t => t.Id),
            StringComparer.OrdinalIgnoreCase);

        // Steps from the options replace the built-in list completely; they are not merged.
        _rawSteps = (options.Steps ?? BuiltInSteps()).ToList();

        // These handlers let a sign-up start the tour and let a newly created event move it past
        // the events step.
        _authService.NewUserSignedUp += OnNewUserSignedUp;
        _eventManagementService.CurrentEventChanged += OnCurrentEventChanged;
    }
    internal static IReadOnlyList<OnboardingStep> BuiltInSteps() =>
[
    // 0 Two opening cards, then the lesson:  the language picker, then the family.
    new(0, OnboardingPhase.CreateEvent, "/dashboard", "[data-tour='lang-selector']", "OnboardingLanguageTitle", "OnboardingLanguageBody",
        IsLanguagePicker: true),
    new(1, OnboardingPhase.CreateEvent, "/dashboard", null, "OnboardingFamilyTitle", "OnboardingFamilyBody",
        IsWelcomeIntro: true),
    // 2 The welcome screen's create card.
    new(2, OnboardingPhase.CreateEvent, "/dashboard", "[data-tour='dashboard-create']", "OnboardingWelcomeTitle", "OnboardingWelcomeBody"),
    // 3 The Events page. The next pages  -  templates, camera, screen design, session  -
    // belong to an event, so the tour holds still here until one is created.
    new(3, OnboardingPhase.CreateEvent, "/events", "[data-tour='create-event']", "OnboardingEventsTitle", "OnboardingEventsBody", RequiresAction: true),
    // 4 Templates, the first of the four configure pages.
    new(4, OnboardingPhase.Configure, "/templates", null, "OnboardingTemplateIntroTitle", "OnboardingTemplateIntroBody"),
    // 5-6 The templates page and its create button.
    new(5, OnboardingPhase.Configure, "/templates", "[data-tour='page-anchor']", "OnboardingTemplateTitle", "OnboardingTemplateBody", "[data-tour='nav-templates']"),
    new(6, OnboardingPhase.Configure, "/templates", "[data-tour='template-create']", "OnboardingTemplateCreateTitle", "OnboardingTemplateCreateBody"),
    // 7-8 The camera: choosing one, then its adjustments.
    new(7, OnboardingPhase.Configure, "/eventsettings?tab=camera", "[data-tour='camera-select']", "OnboardingCameraTitle", "OnboardingCameraBody"),
    new(8, OnboardingPhase.Configure, "/eventsettings?tab=camera", "[data-tour='camera-adjustments']", "OnboardingAdjustTitle", "OnboardingAdjustBody"),
    // 9 Screen design.
    new(9, OnboardingPhase.Configure, "/screenDesign", "[data-tour='page-anchor']", "OnboardingScreenTitle", "OnboardingScreenBody", "[data-tour='nav-screendesign']"),
    // 10 Session.
    new(10, OnboardingPhase.Configure, "/session", "[data-tour='page-anchor']", "OnboardingSessionTitle", "OnboardingSessionBody", "[data-tour='nav-session']"),
    // 11 Back on the dashboard to finish.
    new(11, OnboardingPhase.Configure, "/dashboard", null, "OnboardingFinishTitle", "OnboardingFinishBody"),
];
    /// <summary>A tour step points at a route that exists - either a shell page or a settings
    /// sub-page, and, where it names a tab, a tab that is actually there. Used to prune the
    /// tour to what's here.</summary>
    internal static bool IsRouteAvailable(string route, ISet<string> registeredTabs)
    {
        // A step with no route is always kept.
        if (string.IsNullOrWhiteSpace(route))
        {
            return true;
        }
        // Splits only at the first '?', giving a path and at most one query string.
        var parts = route.Split('?', 2);
        // "/events/new?tab=x" gives parts "/events/new" and "tab=x", and root "events".
        var root = parts[0].Trim('/').Split('/')[0]; // "events/new" is the page "events"

        // The first path segment must be a shell page or the id of a settings sub-page; otherwise
        // the step is dropped.
        if (!ShellRoutes.Contains(root)
            && !SettingsPageViewModel.SettingsSubPageInfos.Any(i => string.Equals(i.Id, root, StringComparison.OrdinalIgnoreCase)))
        {
            return false;
        }
        if (parts.Length == 2)
        {
            // Only "tab" keys are checked, and a pair without '=' is ignored. "tab=camera" passes
            // only when "camera" is a registered tab id, since it is not a shell tab.
            foreach (var pair in parts[1].Split('&'))
            {
                var kv = pair.Split('=', 2);
                if (kv.Length == 2 && kv[0].Equals("tab", StringComparison.OrdinalIgnoreCase)
                    && !ShellEventSettingsTabs.Contains(kv[1]) && !registeredTabs.Contains(kv[1]))
                {
                    return false;
                }
            }
        }
        return true;
    }
    /// <summary>Re-number what's left.</summary>
    internal static IReadOnlyList<OnboardingStep> Normalize(IEnumerable<OnboardingStep> steps) =>
        (steps ?? Enumerable.Empty<OnboardingStep>())
             .Where(s => s != null)
             .Select((s, i) => s with { Index = i })
             .ToList();
    internal static (int selectIndex, int configureIndex) FindFlowIndexes(IReadOnlyList<OnboardingStep> steps)
    {
        // Each result is the first match only: the first step that needs an action, and the first
        // Configure-phase step.
        int select = -1, configure = -1;
        for (int i = 0; i < steps.Count; i++)
        {
            if (select < 0 && steps[i].RequiresAction)
            {
                select = i;
            }
            if (configure < 0 && steps[i].Phase == OnboardingPhase.Configure)
            {
                configure = i;
            }
        }
        return (select, configure);
    }

    /// <summary>Starts the tour for a new user who hasn't opened it themselves. A no-op
    /// unless a new sign-up is pending.</summary>
    public void MaybeStart()
    {
        System.Diagnostics.Trace.WriteLine($"[ONBOARD] MaybeStart enabled={IsEnabled} active={IsActive} pending={_newUserPending} steps={Steps.Count}");
        // Runs only once per pending sign-up, and never over a tour that is already active.
        if (!IsEnabled || IsActive || !_newUserPending) return;
        _startFromServer = true;
        Start();
    }

    public void Start()
    {
        if (!IsEnabled) return;
        // A manual Start always begins again from the first step, even if a tour is already
        // running.
        _index = 0;
        IsActive = true;
        System.Diagnostics.Trace.WriteLine($"[ONBOARD] Start trigger={(_startFromServer ? "newuser" : "manual")} steps={Steps.Count}");
        var trigger = _startFromServer ? "newuser" : "manual";
        _startFromServer = false;
        _telemetry.Event("tutorial_started");
        _telemetry.Log("tutorial_started", ("trigger", trigger));
        // The first step is logged here directly, because GoTo is not used for it.
        _telemetry.Log("tutorial_step", ("step", 0), ("phase", Steps[0].Phase.ToString()), ("route", Steps[0].Route));
        Raise();
    }

    public void Next()
    {
        if (!IsActive) return;

        // On the event-creation step with no events yet, Next skips the configure pages and goes
        // to the final step. If there is no such step the index is -1 and never matches.
        if (_index == _eventsStepIndex && _eventManagementService.CountEvents() == 0)
        {
            GoTo(Steps.Count - 1);
            return;
        }
        // Next on the last step ends the tour and logs it as completed.
        if (_index >= Steps.Count - 1)
        {
            _telemetry.Event("tutorial_completed");
            _telemetry.Log("tutorial_completed", ("last_step", _index));
            Complete();
        }
        else
        {
            GoTo(_index + 1);
        }
    }

    public void Back()
    {
        // Back does nothing on the first step.
        if (!IsActive || _index == 0) return;
        GoTo(_index - 1);
    }

    public void Skip()
    {
        // Skip is logged even when the tour is not active, and it reads Current, so the steps list
        // must not be empty.
        _telemetry.Event("tutorial_skipped");
        _telemetry.Log("tutorial_skipped", ("step", _index), ("phase", Current.Phase.ToString()));
        Complete();
    }

    /// <summary>The Events card's shortcut: jumps to the step that creates the event, from
    /// which the tour resumes on the configure pages once an event exists.</summary>
    public void JumpToCreateEventStep()
    {
        // Needs an active tour and a step that requires an action.
        if (!IsActive || _eventsStepIndex < 0) return;
        GoTo(_eventsStepIndex);
    }

    /// <summary>The dashboard's welcome card ends the tour once the user has chosen a way
    /// forward.</summary>
    public void EndForWelcomeChoice(string choice)
    {
        System.Diagnostics.Trace.WriteLine($"[ONBOARD] EndForWelcomeChoice choice={choice} active={IsActive}");
        if (!IsActive) return;
        // Logged as a skip, with the chosen way forward kept as "welcome_" plus the choice.
        _telemetry.Log("tutorial_skipped", ("step", _index), ("phase", Current.Phase.ToString()),
            ("reason", $"welcome_{choice}"));
        Complete();
    }
    public void Complete()
    {
        System.Diagnostics.Trace.WriteLine($"[ONBOARD] Complete active={IsActive} index={_index} pending={_newUserPending}");
        // Ends the tour and clears the pending sign-up in one step, so MaybeStart cannot begin it
        // again.
        IsActive = false;
        _newUserPending = false;
        Raise();
    }

    private void GoTo(int index)
    {
        // Keeps the index in range: with 12 steps, asking for 12 gives 11 and asking for -1 gives
        // 0.
        _index = Math.Clamp(index, 0, Steps.Count - 1);
        _telemetry.Log("tutorial_step", ("step", _index), ("phase", Current.Phase.ToString()), ("route", Current.Route));
        Raise();
    }

    private void OnNewUserSignedUp()
    {
        // May arrive on the auth background thread; everything below is UI work.
        OnUi(() =>
        {
            System.Diagnostics.Trace.WriteLine($"[ONBOARD] NewUserSignedUp enabled={IsEnabled} active={IsActive} steps={Steps.Count}");
            if (!IsEnabled) return;
            _newUserPending = true;
            MaybeStart();
        });
    }
    private void OnCurrentEventChanged(object sender, EventLocalEntity e)
    {
        // Reacts only while the tour waits on the event-creation step, so event changes elsewhere
        // in the tour leave it alone.
        if (!IsActive || _index != _eventsStepIndex) return;
        if (_configureStartIndex < 0) return;
        if (_eventManagementService.CurrentEvent == null) return;
        // The move runs through OnUi, because GoTo raises StateChanged for UI listeners.
        OnUi(() => GoTo(_configureStartIndex));
    }
    private readonly IUiDispatcher? _ui;

    private void Raise()
    {
        // Calls listeners directly when there is no dispatcher or no dispatch is needed; otherwise
        // it queues them on the UI.
        if (_ui is null || !_ui.IsDispatchRequired)
            StateChanged?.Invoke();
        else
            OnUi(() => StateChanged?.Invoke());
    }

    private void OnUi(Action action)
    {
        // InvokeAsync is not awaited, so a dispatched action runs later and the caller carries on
        // at once.
        if (_ui is null || !_ui.IsDispatchRequired)
			action();
        else
            _ui.InvokeAsync(action);
    }
}
