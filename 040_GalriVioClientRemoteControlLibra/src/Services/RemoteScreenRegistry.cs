using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json;
using GalriVio.Client.RemoteControlLibrary.Interfaces;
using GalriVio.RemoteControlLibrary.Core.Enums;
using GalriVio.RemoteControlLibrary.Core.Models;

namespace GalriVio.Client.RemoteControlLibrary.Services;

/// <summary>
/// Knows which local screen is active and adapts it to the NEUTRAL RFC on demand:
/// snapshot, fresh state with a version, and remote action execution. Screens never
/// see RFC types (slice-1 adapter rule) — all translation lives here.
/// </summary>
public sealed class RemoteScreenRegistry
{
    /// <summary>
    /// Screen keys match case-insensitively, so "Number-Pad" and "number-pad" share one slot, and a
    /// later Register under the same key replaces the earlier instance.
    /// </summary>
    private readonly ConcurrentDictionary<string, IRemoteScreen> _screens =
        new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Outcomes are keyed by CommandId, so a redelivered command gets its first result back instead
    /// of running again.
    /// </summary>
    private readonly ConcurrentDictionary<string, CommandResult> _handledCommands = new();
    /// <summary>
    /// Commands still executing, keyed by CommandId, so a redelivery arriving meanwhile waits for
    /// the first outcome instead of running again.
    /// </summary>
    private readonly ConcurrentDictionary<string, Task<CommandResult>> _inFlightCommands = new();
    /// <summary>
    /// _gate covers _active and _activeKey as a pair. _versionGate covers only the content
    /// signature.
    /// </summary>
    private readonly object _gate = new();
    private readonly object _versionGate = new();
    private readonly IRemoteThemeProvider? _theme;
    private readonly IRemoteOperatorActions? _operator;
    private readonly IRemoteSessionInfo? _session;

    private IRemoteScreen? _active;

    // Monotonic (slice-2 item 1): bumped on every content change and every state
    // notification so the mobile's optimistic-pending clear always fires. IRemoteScreen
    // must never own this — it is stamped here on the single snapshot-construction path.
    private long _stateVersion;

    /// <summary>Content signature of the last built state (version-normalized). A
    /// changed signature increments the version.</summary>
    private string? _lastContentSignature;

    public RemoteScreenRegistry(
        IEnumerable<IRemoteThemeProvider> themeProviders,
        IEnumerable<IRemoteOperatorActions> operatorActions,
        IEnumerable<IRemoteSessionInfo> sessionInfo)
    {
        // When several implementations are registered the last one wins. When there are none the
        // feature is absent, and every use below is null-guarded.
        _session = sessionInfo.LastOrDefault();
        if (_session is not null)
        {
            // Any session, theme or operator change bumps the version and raises StateChanged,
            // even when no screen is active.
            _session.Changed += (_, _) => Bump();
        }

        _theme = themeProviders.LastOrDefault();
        if (_theme is not null)
        {
            _theme.ThemeChanged += (_, _) => Bump();
        }

        _operator = operatorActions.LastOrDefault();
        if (_operator is not null)
        {
            _operator.Changed += (_, _) => Bump();
        }
    }

    /// <summary>Raised whenever the authoritative state changes, so the owner can
    /// debounce and publish.</summary>
    public event EventHandler? StateChanged;

    /// <summary>Monotonic counter the mobile echoes back so stale commands are rejected.</summary>
    public long StateVersion => Interlocked.Read(ref _stateVersion);

    /// <summary>
    /// An empty key means no route is known, so IsAwaitingScreen stays false.
    /// </summary>
    private string _activeKey = "";

    public string ActiveScreenKey { get { lock (_gate) { return _activeKey; } } }

    /// <summary>True = there is no active screen yet but a route/key is already known:
    /// the transition gap between pages (the old screen's teardown cleared _active
    /// before the new one registered). The desktop shell uses this to keep showing
    /// the previous screen underneath until the new one actually registers — no grey
    /// flash, and it beats a timeout that would wrongly restore a pre-preload screen.
    /// False when there is genuinely no screen (e.g. sessions hidden).</summary>
    public bool IsAwaitingScreen
    {
        get
        {
            // A pending settings or pause remote screen is an explicit surface man-
            // agement screen, not an incoming guest page, so it must never enter
            // the guest "awaiting/hold" transition.
            if (_operator?.IsInSettings == true || _operator?.IsPaused == true)
            {
                return false;
            }

            // Awaiting means a key is known but no instance is bound to it. An empty key with no
            // instance means there is no screen at all.
            lock (_gate)
            {
                return _active is null && !string.IsNullOrEmpty(_activeKey);
            }
        }
    }

    /// <summary>True while a remote-control guest claims this kiosk's exclusive guest
    /// slot; the local guest panel dims with a banner, mirroring the operator's pause.</summary>
    public bool GuestClaimed { get; private set; }

    public void Register(IRemoteScreen screen)
    {
        _screens[screen.ScreenKey] = screen;

        // A late-mounting screen (e.g. client-setup preloads after a restart) may
        // be the one the current route is waiting for — claim it, otherwise a
        // remote command could hit the previously active frame screen instead.
        if (string.Equals(screen.ScreenKey, ActiveScreenKey, StringComparison.OrdinalIgnoreCase))
        {
            // Rebinding detaches the previously active instance's StateChanged and attaches this
            // one, even when the old instance had the same key.
            SetActiveScreen(screen.ScreenKey);
        }
    }

    /// <summary>Removes the screen only if it is still the one registered for its key —
    /// otherwise a page that is replaced or remounted re-mounts its new instance first and
    /// the OLD instance's late unmount would wipe the live screen's registration.</summary>
    public void Unregister(IRemoteScreen screen)
    {
        if (_screens.TryGetValue(screen.ScreenKey, out var current)
            && ReferenceEquals(current, screen))
        {
            _screens.TryRemove(screen.ScreenKey, out _);
        }

        bool wasActive;
        lock (_gate)
        {
            wasActive = ReferenceEquals(_active, screen);
        }

        if (wasActive)
        {
            // Re-resolving the same key keeps the route but binds whatever instance is now
            // registered for it. If there is none, _active is null and IsAwaitingScreen turns
            // true.
            SetActiveScreen(ActiveScreenKey);
        }
    }

    public void SetActiveScreen(string screenKey)
    {
        // Unsubscribing before the swap stops a replaced screen from bumping. Reselecting the same
        // instance ends with exactly one subscription.
        lock (_gate)
        {
            if (_active is not null)
            {
                _active.StateChanged -= OnActiveStateChanged;
            }

            // A null key is stored as "", which never matches a registered screen.
            _activeKey = screenKey ?? "";
            _active = _screens.TryGetValue(_activeKey, out var next) ? next : null;

            if (_active is not null)
            {
                _active.StateChanged += OnActiveStateChanged;
            }
        }

        // Bump runs outside the lock, so StateChanged handlers never execute while _gate is held.
        Bump();
    }

    public void OnRouteChanged(string route)
    {
        // The lookup is case-insensitive, the same as Register.
        if (!string.IsNullOrEmpty(route) && _screens.ContainsKey(route))
        {
            SetActiveScreen(route);
            return;
        }

        // Navigating to a screen that remote control doesn't model (settings, QR…):
        // keep the previous surface state visible — do not wipe the mobile's controls.
        lock (_gate)
        {
            if (_active is not null)
            {
                return;
            }
        }

        // Only reached with nothing active. The route becomes the key, and since no screen has
        // that key yet, IsAwaitingScreen is true until one registers. An empty route leaves it
        // false.
        SetActiveScreen(route);
    }

    public void SetGuestClaimed(bool claimed)
    {
        // A repeated call with the same value returns without bumping the version.
        if (GuestClaimed == claimed)
        {
            return;
        }

        GuestClaimed = claimed;
        Bump();
    }

    /// <summary>
    /// Builds a fresh neutral snapshot. If the active screen fails to build we still
    /// return a minimal state (screen key only) — items 1/3 of slice 3 (single best
    /// plausible state vs hold; KioskState is one complete snapshot).
    /// </summary>
    public KioskState BuildState(string? kioskChannelId, string? eventCloudId)
    {
        // The pair is copied under the lock and built outside it, so a slow screen BuildState
        // never holds _gate.
        IRemoteScreen? screen;
        string screenKey;
        lock (_gate)
        {
            screen = _active;
            screenKey = _activeKey;
        }

        KioskState state;
        try
        {
            // Settings takes precedence over pause: when both are true the key is "settings".
            if (_operator?.IsInSettings == true)
            {
                // Settings owns the real panel while remote control is visible.
                state = new KioskState();
                screenKey = "settings";
            }
            else
            {
                // Pause replaces the screen's content with only the title, and the screen's
                // BuildState is not called. A null screen yields an empty state.
                state = _operator?.IsPaused == true
                    ? new KioskState { Title = _operator.PausedTitle }
                    : screen?.BuildState() ?? new KioskState();
                if (_operator?.IsPaused == true)
                {
                    screenKey = "pause";
                }
            }
        }
        catch (Exception ex)
        {
            // On failure the key computed so far is kept and the state stays minimal.
            Trace.WriteLine($"[REMOTE] BuildState failed screen={screenKey}: {ex.GetType().Name} {ex.Message}");
            state = new KioskState();
        }

        // This overrides any key the screen set itself.
        state.ScreenKey = screenKey;

        // While paused the kiosk is away deliberately: no guest session exists to
        // act on. Settings has the same rule — its unrelated main-view preload
        // session (or a home-screen createOrder preload) must not be offered for
        // selection/idle paths while the settings surface owns the guest side.
        if (_operator?.IsInSettings == true || _operator?.IsPaused == true)
        {
            state.SessionCloudId = null;
        }
        else if (string.IsNullOrEmpty(state.SessionCloudId))
        {
            // Central rule (the old idle+selection injection, moved out of every
            // screen): whenever the screen has no own session — createOrder-driven
            // screens, non-session kinds — use the registry's current session.
            state.SessionCloudId = _session?.CurrentSessionCloudId;
        }
        // These are stamped after the build, so nothing a screen sets for them survives.
        state.KioskChannelId = kioskChannelId;
        state.EventCloudId = eventCloudId;
        state.GuestClaimed = GuestClaimed;

        // Theme: authoritative from the kiosk design so the phone mirrors even
        // before it customizes.
        try
        {
            // The theme lookup uses the effective key ("settings" and "pause" included) but the
            // active screen's background keys.
            var screenTheme = _theme?.BuildTheme(
                screenKey,
                screen?.BackgroundSettingKey,
                screen?.BackgroundOpacityKey);
            // The screen's own theme wins field by field, and the provider only fills gaps.
            state.Theme = state.Theme is null
                ? screenTheme
                : MergeTheme(state.Theme, screenTheme);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[REMOTE] BuildTheme failed screen={screenKey}: {ex.GetType().Name} {ex.Message}");
        }

        // Operator actions are appended after the screen's. If they fail, the screen's actions
        // remain.
        state.Actions ??= [];
        if (_operator is not null)
        {
            try
            {
                state.Actions.AddRange(_operator.GetActions());
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[REMOTE] operator actions failed: {ex.GetType().Name}");
            }
        }

        // This must stay last, because everything set above feeds the signature.
        state.StateVersion = VersionFor(state);
        return state;
    }

    /// <summary>
    /// Increments only when the content actually changes, so the mobile's optimistic
    /// command reconciliation (pending → confirmed → revert) settles after a few publishes
    /// instead of chasing a clock.
    /// </summary>
    private long VersionFor(KioskState state)
    {
        // Zeroing first keeps the previous version out of the signature. Otherwise every build
        // would look like a content change.
        state.StateVersion = 0;
        string signature;
        try
        {
            signature = JsonSerializer.Serialize(state);
        }
        catch
        {
            // A state that cannot be serialized keeps the current version without a bump.
            return StateVersion;
        }

        lock (_versionGate)
        {
            if (signature != _lastContentSignature)
            {
                // Every content change must bump; the first signature only sets the baseline.
                if (_lastContentSignature is not null)
                {
                    // Example: the first build records a baseline at version N. A later build with
                    // different content returns N+1, and identical content stays at N.
                    Interlocked.Increment(ref _stateVersion);
                }

                _lastContentSignature = signature;
            }
        }

        // Bump increments the same counter, so the value also rises on notifications that do not
        // change content.
        return StateVersion;
    }
    /// <summary>Fills options the screen didn't set (colors, logo, background) from the
    /// kiosk-wide theme provider. The background is only taken over when the screen has
    /// no background of its own.</summary>
    private static RemoteTheme MergeTheme(RemoteTheme screen, RemoteTheme? general)
    {
        // A null provider theme leaves the screen's theme untouched.
        if (general is null)
        {
            return screen;
        }
        screen.BackgroundCss ??= general.BackgroundCss;
        screen.ButtonBackgroundCss ??= general.ButtonBackgroundCss;
        screen.ButtonTextColor ??= general.ButtonTextColor;
        screen.PrimaryColor ??= general.PrimaryColor;
        screen.SecondaryColor ??= general.SecondaryColor;
        screen.TextColor ??= general.TextColor;
        screen.LogoCloudId ??= general.LogoCloudId;
        // Background fields are copied as a group, so the media id, type and sample flag all come
        // from one source. A screen sample background blocks inheritance.
        if (screen.BackgroundMediaCloudId is null && !screen.BackgroundIsSample)
        {
            screen.BackgroundMediaCloudId = general.BackgroundMediaCloudId;
            screen.BackgroundMediaType = general.BackgroundMediaType;
            screen.BackgroundIsSample = general.BackgroundIsSample;
            screen.BackgroundOpacity ??= general.BackgroundOpacity;
        }
        return screen;
    }

    private void OnActiveStateChanged(object? sender, EventArgs e) => Bump();

    private void Bump()
    {
        // The increment comes before the raise, so handlers that read StateVersion see the new
        // value.
        Interlocked.Increment(ref _stateVersion);
        StateChanged?.Invoke(this, EventArgs.Empty);
    }


    public async Task<CommandResult> ExecuteAsync(RemoteCommand command, CancellationToken ct)
    {
        // A null or empty CommandId skips the duplicate check, and such commands run every time.
        if (!string.IsNullOrEmpty(command.CommandId)
            && _handledCommands.TryGetValue(command.CommandId, out var previousResult))
        {
            return previousResult;
        }

        TaskCompletionSource<CommandResult>? pending = null;
        if (!string.IsNullOrEmpty(command.CommandId))
        {
            pending = new TaskCompletionSource<CommandResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            var running = _inFlightCommands.GetOrAdd(command.CommandId, pending.Task);
            if (running != pending.Task)
            {
                return await running.ConfigureAwait(false);
            }

            if (_handledCommands.TryGetValue(command.CommandId, out var handledMeanwhile))
            {
                _inFlightCommands.TryRemove(command.CommandId, out _);
                pending.SetResult(handledMeanwhile);
                return handledMeanwhile;
            }
        }

        CommandResult outcome;
        try
        {
            outcome = await ExecuteCoreAsync(command, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            if (pending is not null)
            {
                _inFlightCommands.TryRemove(command.CommandId!, out _);
                pending.SetException(ex);
                // Marks the fault observed, so a run with no waiting redelivery is not reported as
                // an unobserved task exception.
                _ = pending.Task.Exception;
            }

            throw;
        }

        if (!string.IsNullOrEmpty(command.CommandId))
        {
            // Rejections are cached too, so a retried rejected command gets the same reason
            // without re-checking.
            _handledCommands[command.CommandId] = outcome;
            TrimHandledCommands();
            _inFlightCommands.TryRemove(command.CommandId, out _);
            pending!.SetResult(outcome);
        }

        Trace.WriteLine($"[REMOTE] command={command.ActionId} role={command.Role} accepted={outcome.Accepted} reason={outcome.Reason ?? "-"}");
        return outcome;
    }

    private async Task<CommandResult> ExecuteCoreAsync(RemoteCommand command, CancellationToken ct)
    {
        // Shell operator actions are checked first, so they run on any screen, including while
        // paused, in settings or with no active screen.
        if (_operator?.GetActions().FirstOrDefault(a => a.Id == command.ActionId) is not null)
        {
            // These are Operator-only regardless of the RemoteAction.Role the shell declared.
            if (command.Role != RemoteRole.Operator)
            {
                return Reject(command, "not_allowed_for_role");
            }

            try
            {
                return await _operator.TryExecuteAsync(command.ActionId).ConfigureAwait(false)
                    ? new CommandResult { CommandId = command.CommandId, Accepted = true }
                    : Reject(command, "execution_failed");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[REMOTE] operator action failed action={command.ActionId}: {ex.GetType().Name} {ex.Message}");
                return Reject(command, "execution_failed");
            }
        }

        // Pause is checked before settings. When both are true the reason is screen_not_remotable.
        if (_operator?.IsPaused == true)
        {
            return Reject(command, "screen_not_remotable");
        }
        if (_operator?.IsInSettings == true)
        {
            return Reject(command, "action_not_available");
        }

        IRemoteScreen? screen;
        lock (_gate)
        {
            screen = _active;
        }

        if (screen is null)
        {
            return Reject(command, "screen_not_remotable");
        }

        // Staleness only picks the rejection reason. A stale command whose action is still present
        // and enabled still runs.
        var staleVersion = command.StateVersion != StateVersion;

        KioskState fresh;
        try
        {
            // The state is rebuilt right before execution rather than taken from the published
            // snapshot, so the check sees the screen as it is now.
            fresh = screen.BuildState();
        }
        catch
        {
            return Reject(command, "screen_not_remotable");
        }

        var action = fresh.Actions?.Find(a => a.Id == command.ActionId);
        // "choice" and "submitFields" pass without a listed action: a choice needs an args "id"
        // matching a current choice, and a submit needs at least one field. A listed action with
        // the same id takes precedence.
        var validChoice = action is null
                          && command.ActionId == "choice"
                          && command.Args?.TryGetValue("id", out var choiceId) == true
                          && fresh.Choices?.Any(c => c.Id == choiceId) == true;

        var validSubmit = action is null
                          && command.ActionId == "submitFields"
                          && fresh.Fields is { Count: > 0 };

        if ((action is null && !validChoice && !validSubmit) || (action is not null && !action.Enabled))
        {
            return Reject(command, staleVersion ? "stale_state" : "action_not_available");
        }

        // The role gate applies only to listed actions. Choice and submit are open to any role.
        if (action is not null && action.Role == RemoteRole.Operator && command.Role != RemoteRole.Operator)
        {
            return Reject(command, "not_allowed_for_role");
        }

        try
        {
            return await screen.ExecuteAsync(command.ActionId, command.Args, ct).ConfigureAwait(false)
                ? new CommandResult { CommandId = command.CommandId, Accepted = true }
                : Reject(command, "execution_failed");
        }
        catch (RemoteCommandRejectedException ex)
        {
            // The screen refused mid-flight (already in progress, etc.) — make sure
            // the phone's optimistic state clears even if nothing else changed.
            Bump();
            return Reject(command, ex.Reason);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"[REMOTE] Execute failed action={command.ActionId}: {ex.GetType().Name} {ex.Message}");
            return Reject(command, "execution_failed");
        }
    }

    private static CommandResult Reject(RemoteCommand command, string reason) => new()
    {
        CommandId = command.CommandId,
        Accepted = false,
        Reason = reason
    };

    /// <summary>
    /// Above 256 entries, 128 keys are dropped to keep the cache bounded. A dropped id runs again
    /// if it is redelivered.
    /// </summary>
    private void TrimHandledCommands()
    {
        if (_handledCommands.Count <= 256)
        {
            return;
        }

        foreach (var key in _handledCommands.Keys.Take(128).ToList())
        {
            _handledCommands.TryRemove(key, out _);
        }
    }
}
