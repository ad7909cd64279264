/*
 * Supplies and runs the operator actions for the remote dock, switching between a settings mode
 * and a booth mode. A volatile flag holds the mode. It starts from the shell's visibility, turns
 * true when the shell becomes visible and turns false on any booth route change. In settings mode
 * with a selected event there is one Start action per run mode; otherwise there is a single Pause
 * or Resume action. Actions run through the UI dispatcher. Changed fires on pause changes and on
 * mode flips so callers re-read GetActions.
 */
using System.Diagnostics;
using System.Globalization;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using GalriVio.Client.RemoteControlLibrary.Interfaces;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Localization;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.RemoteControlLibrary.Core.Enums;
using GalriVio.RemoteControlLibrary.Core.Models;

namespace GalriVio.Client.RemoteControlLibrary.UI.MAUI.Services;

/// <summary>
/// The started app's remote actions, matched to its mode by a live
/// screen-route channel: settings screen → one Start action per run mode;
/// anything else (booth) → Pause/Resume.
/// </summary>
public sealed class RemoteOperatorActions : IRemoteOperatorActions, IDisposable
{
	public const string ActionPause = "op_pause";
	public const string ActionResume = "op_resume";
	/// <summary>
	/// A run action id is this prefix plus the mode Id, e.g. mode "photo" becomes "op_run_photo",
	/// and TryExecuteAsync strips the prefix to get "photo" back.
	/// </summary>
	public const string RunModePrefix = "op_run_";

	private readonly AppPauseManager? _pause;
	private readonly SettingsLayoutViewModel? _shell;
	private readonly IScreenRouteNotifier? _routes;
	private readonly IUiDispatcher? _ui;
	/// <summary>
	/// Volatile, so reads in GetActions and TryExecuteAsync see the latest value written by the
	/// event handlers.
	/// </summary>
	private volatile bool _inSettings;

	public RemoteOperatorActions(IServiceProvider services)
	{
		// Each dependency is resolved with GetService and may be null; any missing one turns its
		// actions into an empty list or a false result.
		_ui = services.GetService(typeof(IUiDispatcher)) as IUiDispatcher;
		_pause = services.GetService(typeof(AppPauseManager)) as AppPauseManager;
		if (_pause != null)
		{
			_pause.PauseStateChanged += OnPauseChanged;
		}

		_shell = services.GetService(typeof(SettingsLayoutViewModel)) as SettingsLayoutViewModel;
		if (_shell != null)
		{
			// Seeded from the current visibility so the mode is right before the first event
			// arrives.
			_inSettings = _shell.IsShellVisible;
			_shell.ShellVisibilityChanged += OnShellVisibilityChanged;
		}

		_routes = services.GetService(typeof(IScreenRouteNotifier)) as IScreenRouteNotifier;
		if (_routes != null)
		{
			_routes.RouteChanged += OnBoothRouteChanged;
		}
	}

	/// <summary>
	/// Reports false while in settings, even if the pause manager is paused.
	/// </summary>
	public bool IsPaused => !_inSettings && _pause?.IsPaused == true;
	public bool IsInSettings => _inSettings;
	public string PausedTitle => Text("RC_OpPausedTitle");

	public event EventHandler? Changed;

	public IReadOnlyList<RemoteAction> GetActions()
	{
		if (_inSettings && _shell != null)
		{
			if (!_shell.HasSelectedEvent)
			{
				// Without a selected event no run mode can start, so no actions are offered.
				return Array.Empty<RemoteAction>();
			}

			// The first run mode is styled Primary and the rest Secondary, e.g. three modes give
			// Primary, Secondary, Secondary.
			return _shell.RunModes
				.Select((m, i) => new RemoteAction
				{
					Id = RunModePrefix + m.Id,
					Label = _shell.RunModeTitle(m),
					Role = RemoteRole.Operator,
					Style = i == 0 ? RemoteActionStyle.Primary : RemoteActionStyle.Secondary
				})
				.ToList();
		}

		if (_pause == null)
		{
			return Array.Empty<RemoteAction>();
		}

		// Always exactly one action: Resume (Primary) when paused, Pause (Secondary) otherwise.
		return new[]
		{
			_pause.IsPaused
				? new RemoteAction { Id = ActionResume, Label = Text("RC_OpResume"), Role = RemoteRole.Operator, Style = RemoteActionStyle.Primary }
				: new RemoteAction { Id = ActionPause, Label = Text("RC_OpPause"), Role = RemoteRole.Operator, Style = RemoteActionStyle.Secondary }
		};
	}

	public async Task<bool> TryExecuteAsync(string actionId)
	{
		if (actionId.StartsWith(RunModePrefix, StringComparison.Ordinal))
		{
			// Run actions are accepted only in settings mode, matching what GetActions offers.
			if (!_inSettings || _shell == null || _ui == null)
			{
				return false;
			}

			var modeId = actionId[RunModePrefix.Length..];
			var started = false;
			// The start call runs on the UI dispatcher, and the captured local carries its result
			// back to the caller.
			await _ui.InvokeAsync(async () => started = await _shell.StartRunModeByIdAsync(modeId));
			return started;
		}

		// Pause and resume are refused in settings mode, again matching GetActions.
		if (_pause == null || _inSettings || _ui == null)
		{
			return false;
		}

		bool? target = actionId switch
		{
			ActionPause => true,
			ActionResume => false,
			_ => null
		};
		// Any id other than the two pause ids maps to null and is rejected.
		if (target == null)
		{
			return false;
		}

		// Returns true once the value is set, whether or not the pause state actually changed.
		await _ui.InvokeAsync(() => _pause.IsPaused = target.Value);
		return true;
	}

	private void OnPauseChanged(object? sender, bool paused) => Changed?.Invoke(this, EventArgs.Empty);

	private void OnShellVisibilityChanged()
	{
		// Only the shell becoming visible is handled; leaving settings is detected by the booth
		// route event instead.
		if (_shell?.IsShellVisible == true)
		{
			SetInSettings(true);
		}
	}

	/// <summary>
	/// Any booth route, whatever its value, means the app is no longer in settings.
	/// </summary>
	private void OnBoothRouteChanged(object? sender, string route) => SetInSettings(false);

	private void SetInSettings(bool value)
	{
		// Changed fires only on a real flip, so repeated route events do not trigger extra
		// rebuilds.
		if (_inSettings != value)
		{
			_inSettings = value;
			Trace.WriteLine($"[REMOTE] operator inSettings={value}");
			Changed?.Invoke(this, EventArgs.Empty);
		}
	}

	private static string Text(string key)
	{
		var culture = LocalizationService.Instance?.Culture ?? CultureInfo.CurrentUICulture;
		// A missing resource falls back to the key itself, e.g. "RC_OpPause".
		return RemoteControlResource.Get(key, culture) ?? key;
	}

	/// <summary>
	/// Unsubscribes from the same three sources used in the constructor, so they stop calling into
	/// this instance and no longer hold a reference to it.
	/// </summary>
	public void Dispose()
	{
		if (_pause != null)
		{
			_pause.PauseStateChanged -= OnPauseChanged;
		}

		if (_shell != null)
		{
			_shell.ShellVisibilityChanged -= OnShellVisibilityChanged;
		}

		if (_routes != null)
		{
			_routes.RouteChanged -= OnBoothRouteChanged;
		}
	}
}
