/*
 * Registers a kiosk channel over the API, then opens a Realtime hub connection for that channel
 * and turns incoming hub calls into this object's events. ConnectAsync and DisconnectAsync hold
 * _lifecycle, so registrations and teardowns run one at a time, and StopCoreAsync is the shared
 * teardown path. Each hub transition raises ConnectionStateChanged, and each entry to Connected
 * also raises StateRequested. Outgoing sends are dropped silently while the hub is not connected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.RealtimeLibrary.Interfaces;
using GalriVio.Client.RealtimeLibrary.Models;
using GalriVio.Client.RemoteControlLibrary.Interfaces;
using GalriVio.RemoteControlLibrary.Core.Enums;
using GalriVio.RemoteControlLibrary.Core.Models;

namespace GalriVio.Client.RemoteControlLibrary.Services;

/// <summary>
/// IRemoteControlTransport over the API client (register/unregister) and the Realtime
/// connection (the kiosk hub). Every hub state change is forwarded, and a fresh connection
/// asks for the current state to be published.
/// </summary>
public sealed class ApiRemoteControlTransport : IRemoteControlTransport, IAsyncDisposable
{
	/// <summary>
	/// Used as the timeout for both the register and the unregister POST.
	/// </summary>
	private const int RegisterTimeoutSeconds = 20;

	private readonly IApiClientService _api;
	private readonly IRealtimeConnectionFactory _realtime;
	/// <summary>
	/// Lets only one ConnectAsync or DisconnectAsync run at a time; DisposeAsync does not take it.
	/// </summary>
	private readonly SemaphoreSlim _lifecycle = new(1, 1);
	/// <summary>
	/// Null when disconnected; OnConnectionStateChanged also compares event senders against it to
	/// recognise the current connection.
	/// </summary>
	private IRealtimeConnection? _connection;

	public ApiRemoteControlTransport(IApiClientService api, IRealtimeConnectionFactory realtime)
	{
		_api = api;
		_realtime = realtime;
	}

	public bool IsConnected => _connection?.State == RealtimeConnectionState.Connected;

	/// <summary>
	/// Connecting counts here too, so while the first StartAsync runs, IsConnected is false and
	/// IsReconnecting is true.
	/// </summary>
	public bool IsReconnecting => _connection?.State is RealtimeConnectionState.Reconnecting or RealtimeConnectionState.Connecting;

	public string? KioskChannelId { get; private set; }

	public event EventHandler<RemoteCommand>? CommandReceived;

	public event EventHandler<GuestMediaReady>? GuestMediaReceived;

	public event EventHandler<bool>? GuestClaimChanged;

	public event EventHandler? StateRequested;

	public event EventHandler? ConnectionStateChanged;

	public bool ServerGuestEnabled { get; private set; }

	public bool ServerSharedUploadEnabled { get; private set; }

	public async Task<bool> ConnectAsync(string eventCloudId, bool operatorEnabled, bool guestEnabled, bool sharedUploadEnabled, CancellationToken ct)
	{
		await _lifecycle.WaitAsync(ct).ConfigureAwait(false);
		try
		{
			// A second ConnectAsync first disposes the old hub and unregisters the old channel,
			// then registers a new one.
			await StopCoreAsync(unregister: true).ConfigureAwait(false);

			KioskRegisterResponse? res;
			try
			{
				// WaitAsync(ct) lets cancellation abandon the wait, since the post itself takes
				// only a timeout and no token.
				res = await _api.SendPostRequest<KioskRegisterRequest, KioskRegisterResponse>(
					"remote/kiosk/register",
					new KioskRegisterRequest { EventCloudId = eventCloudId, OperatorEnabled = operatorEnabled, GuestEnabled = guestEnabled, SharedUploadEnabled = sharedUploadEnabled },
					RegisterTimeoutSeconds,
					customHeaders: null)
					.WaitAsync(ct).ConfigureAwait(false);
			}
			catch (OperationCanceledException)
			{
				// Cancellation reaches the caller; any other failure is logged by type name only
				// and reported as false.
				throw;
			}
			catch (Exception ex)
			{
				Trace.WriteLine("[REMOTE] register failed: " + ex.GetType().Name);
				return false;
			}

			// Nothing is stored unless the response exists, Success is true, the result code is
			// Success and a channel id is present.
			if (res is null || !res.Success || res.ResultCode != RemoteControlResultCode.Success || string.IsNullOrEmpty(res.KioskChannelId))
			{
				Trace.WriteLine($"[REMOTE] register rejected code={res?.ResultCode} status={res?.StatusCode}");
				return false;
			}

			KioskChannelId = res.KioskChannelId;
			// The server flags come from the response, not from the requested arguments.
			ServerGuestEnabled = res.GuestEnabled;
			ServerSharedUploadEnabled = res.SharedUploadEnabled;

			// The kioskChannelId rides both the hub URL and a request header.
			var path = "hubs/remote?kioskChannelId=" + Uri.EscapeDataString(res.KioskChannelId);
			var connection = _realtime.Create(
				path,
				new RealtimeConnectionOptions { Headers = new Dictionary<string, string> { ["kioskChannelId"] = res.KioskChannelId } });

			connection.On<RemoteCommand>("ExecuteCommand", (c) => CommandReceived?.Invoke(this, c));
			connection.On<GuestMediaReady>("GuestMediaReady", (m) => GuestMediaReceived?.Invoke(this, m));
			connection.On<bool>("GuestClaimChanged", (claimed) => GuestClaimChanged?.Invoke(this, claimed));
			connection.On("RequestState", () =>
			{
				StateRequested?.Invoke(this, EventArgs.Empty);
				return Task.CompletedTask;
			});
			// Subscribed before StartAsync, so a transition to Connected during start is seen.
			connection.StateChanged += OnConnectionStateChanged;

			// Assigned before starting so the sender check accepts events raised during start; if
			// StartAsync throws, this connection and the channel id stay stored until the next
			// teardown.
			_connection = connection;
			await connection.StartAsync(ct).ConfigureAwait(false);

			Trace.WriteLine($"[REMOTE] channel={KioskChannelId} state={connection.State} host={connection.ConnectedBaseUrl ?? "-"} operator={res.OperatorEnabled} guest={res.GuestEnabled} sharedUpload={res.SharedUploadEnabled}");
			return true;
		}
		finally
		{
			_lifecycle.Release();
		}
	}

	private void OnConnectionStateChanged(object? sender, RealtimeStateChangedEventArgs e)
	{
		// Drops events from a connection that was replaced or cleared by StopCoreAsync.
		if (!ReferenceEquals(sender, _connection))
		{
			return;
		}

		Trace.WriteLine($"[REMOTE] hub {e.OldState}->{e.NewState} reason={e.Reason} host={e.BaseUrl ?? "-"}"
			+ (e.NextAttemptIn is { } wait ? $" next={wait.TotalSeconds:0}s" : "")
			+ (e.Error is { } err ? " error=" + err.GetType().Name : ""));

		ConnectionStateChanged?.Invoke(this, EventArgs.Empty);

		// Sends made while offline were dropped, so every entry to Connected, first or after a
		// reconnect, asks for the state to be published again.
		if (e.NewState == RealtimeConnectionState.Connected)
		{
			StateRequested?.Invoke(this, EventArgs.Empty);
		}
	}

	public async Task DisconnectAsync()
	{
		await _lifecycle.WaitAsync().ConfigureAwait(false);
		try
		{
			await StopCoreAsync(unregister: true).ConfigureAwait(false);
		}
		finally
		{
			_lifecycle.Release();
		}
	}

	public Task PublishStateAsync(KioskState state, CancellationToken ct)
	{
		return SendAsync("PublishState", state, ct);
	}

	public Task ReportCommandResultAsync(CommandResult result, CancellationToken ct)
	{
		return SendAsync("ReportCommandResult", result, ct);
	}

	private async Task SendAsync(string method, object payload, CancellationToken ct)
	{
		// Copied to a local so that a concurrent StopCoreAsync clearing the field cannot change
		// the connection mid-call.
		var connection = _connection;
		if (connection is null || connection.State != RealtimeConnectionState.Connected)
		{
			return; // Offline: the next state publish (on reconnect) carries the new state.
		}

		// Failures never reach the caller: cancellation is ignored silently, other errors are
		// logged.
		try
		{
			await connection.SendAsync(method, payload, ct).ConfigureAwait(false);
		}
		catch (OperationCanceledException)
		{
		}
		catch (Exception ex)
		{
			Trace.WriteLine("[REMOTE] send " + method + " failed: " + ex.GetType().Name);
		}
	}

	/// <summary>Tears the hub down and, when asked, releases the kiosk channel.</summary>
	private async Task StopCoreAsync(bool unregister)
	{
		// The fields are cleared before any await, so during teardown IsConnected is false and
		// SendAsync drops messages.
		var connection = _connection;
		var channel = KioskChannelId;
		_connection = null;
		KioskChannelId = null;
		ServerGuestEnabled = false;
		ServerSharedUploadEnabled = false;

		if (connection is not null)
		{
			// Unsubscribed before disposal so the closing transitions raise no events.
			connection.StateChanged -= OnConnectionStateChanged;
			try
			{
				await connection.DisposeAsync().ConfigureAwait(false);
			}
			catch
			{
			}
		}

		// Unregisters only when asked and a channel was held; a failure is logged, not thrown.
		if (unregister && !string.IsNullOrEmpty(channel))
		{
			try
			{
				await _api.SendPostRequest<KioskUnregisterRequest, KioskUnregisterResponse>(
						"remote/kiosk/unregister",
						new KioskUnregisterRequest { KioskChannelId = channel! },
						RegisterTimeoutSeconds,
						customHeaders: null)
					.ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Trace.WriteLine("[REMOTE] unregister failed: " + ex.GetType().Name);
			}

			Trace.WriteLine("[REMOTE] disconnected channel=" + channel);
		}
	}

	public async ValueTask DisposeAsync()
	{
		// Disposal leaves the channel registered and does not wait on _lifecycle.
		await StopCoreAsync(unregister: false).ConfigureAwait(false);
		_lifecycle.Dispose();
	}
}
