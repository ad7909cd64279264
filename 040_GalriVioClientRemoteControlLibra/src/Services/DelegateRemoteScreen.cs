/*
 * Adapts a pair of delegates to IRemoteScreen: BuildState calls the build delegate and
 * ExecuteAsync calls the execute delegate. Refresh rebuilds the state, reduces it to a text
 * signature and raises StateChanged only when that signature differs from the last one notified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.RemoteControlLibrary.Interfaces;
using GalriVio.RemoteControlLibrary.Core.Enums;
using GalriVio.RemoteControlLibrary.Core.Models;

namespace GalriVio.Client.RemoteControlLibrary.Services;

/// <summary>
/// Lambda based <see cref="IRemoteScreen"/> for screens whose actions are few enough not to
/// warrant their own class. State changes are detected by comparing a cheap signature of the
/// built state.
/// </summary>
public sealed class DelegateRemoteScreen : IRemoteScreen
{
	private readonly Func<KioskState> _build;
	private readonly Func<string, IReadOnlyDictionary<string, string>?, Task<bool>> _execute;
	/// <summary>
	/// A signature always contains eight "|" separators, so it never equals this initial empty
	/// value and the first successful Refresh always notifies.
	/// </summary>
	private string _lastSignature = "";

	public DelegateRemoteScreen(
		string screenKey,
		Func<KioskState> build,
		Func<string, IReadOnlyDictionary<string, string>?, Task<bool>> execute,
		string? backgroundSettingKey = null,
		string? backgroundOpacityKey = null)
	{
		ScreenKey = screenKey;
		BackgroundSettingKey = backgroundSettingKey;
		BackgroundOpacityKey = backgroundOpacityKey;
		_build = build;
		_execute = execute;
	}

	public string ScreenKey { get; }

	public string? BackgroundSettingKey { get; }

	public string? BackgroundOpacityKey { get; }

	public event EventHandler? StateChanged;

	public KioskState BuildState()
	{
		return _build();
	}

	public Task<bool> ExecuteAsync(string actionId, IReadOnlyDictionary<string, string>? args, CancellationToken ct)
	{
		// The cancellation token is not passed to the delegate.
		return _execute(actionId, args);
	}

	/// <summary>Re-evaluate and notify if the rendered state changed.</summary>
	public void Refresh()
	{
		KioskState state;
		try
		{
			state = _build();
		}
		catch
		{
			// A throwing build leaves _lastSignature untouched and raises nothing.
			return;
		}

		// Only the listed values count, so a change elsewhere in the state raises no event; an
		// action with Id "ok", Label "OK" and Enabled true contributes "ok:OK:True:" followed by
		// its Role.
		var signature = string.Join("|",
			state.Title,
			state.Subtitle,
			state.Body,
			state.ShareUrl,
			string.Join(",", state.Actions?.Select(a => $"{a.Id}:{a.Label}:{a.Enabled}:{a.Role}") ?? Enumerable.Empty<string>()),
			string.Join(",", state.Choices?.Select(c => $"{c.Id}:{c.Label}") ?? Enumerable.Empty<string>()),
			string.Join(",", state.Fields?.Select(f => $"{f.Id}:{f.Value}:{f.Error}") ?? Enumerable.Empty<string>()),
			state.MediaRequest is { } req ? $"{req.Kind}:{req.Total}:{req.Received}:{req.NextCaptureIndex}" : "",
			state.Progress is { } progress ? $"{progress.Countdown}:{progress.Percent}" : "");

		if (signature == _lastSignature)
		{
			return;
		}

		// Stored before raising, so a handler that calls Refresh again sees no change.
		_lastSignature = signature;
		StateChanged?.Invoke(this, EventArgs.Empty);
	}
}
