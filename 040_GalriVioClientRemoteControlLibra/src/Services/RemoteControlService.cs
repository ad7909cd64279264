using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.RemoteControlLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.RemoteControlLibrary.Core.Enums;
using GalriVio.RemoteControlLibrary.Core.Models;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics;

namespace GalriVio.Client.RemoteControlLibrary.Services
{
    /// <summary>
    /// Orchestrates the kiosk remote-control pipeline:
    /// - decides WHEN the pipeline runs (only when an event is selected and at least one of the
    ///   feature toggles is on; all off = zero relay traffic),
    /// - creates guest tickets and rotates the operator and shared upload links on demand,
    /// - publishes state to the relay on every change,
    /// - executes commands the relay delivers.
    /// </summary>
    public sealed class RemoteControlService : IDisposable
    {
        /// <summary>
        /// Debounce before re-evaluating the pipeline after a settings or event change.
        /// </summary>
        private static readonly TimeSpan EvaluateDelay = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// Debounce that coalesces registry changes into one published state.
        /// </summary>
        private static readonly TimeSpan PublishDelay = TimeSpan.FromMilliseconds(150);
        /// <summary>
        /// Extra hold on publishing while the registry awaits a screen registration.
        /// </summary>
        private static readonly TimeSpan ScreenRegistrationGrace = TimeSpan.FromMilliseconds(2500);
        /// <summary>
        /// Timeout value passed with every ticket and link request.
        /// </summary>
        private const int TicketTimeoutSeconds = 20;

        private readonly ISettingsService _settings;
        private readonly EventManagementService _events;
        private readonly IRemoteControlTransport _transport;
        private readonly IApiClientService _api;
        private readonly IServiceProvider _services;
        private IScreenRouteNotifier? _routes;

        private readonly SemaphoreSlim _evaluateGate = new(1, 1);
        private readonly CancellationTokenSource _life = new();
        private CancellationTokenSource? _evaluateDebounce;
        private CancellationTokenSource? _publishDebounce;
        private (string EventCloudId, bool Operator, bool Guest, bool Shared)? _connectedFor;
        private bool _started;
        private int _failedAttempts;

        public RemoteControlService(
            ISettingsService settings,
            EventManagementService events,
            IRemoteControlTransport transport,
            RemoteScreenRegistry registry,
            IApiClientService api,
            IServiceProvider services)
        {
            _settings = settings;
            _events = events;
            _transport = transport;
            _api = api;
            _services = services;
            Registry = registry;
        }

        public RemoteScreenRegistry Registry { get; }

        public bool IsConnected => _transport.IsConnected;

        /// <summary>
        /// A missing setting counts as off, and every toggle is off while no event is selected.
        /// </summary>
        public bool IsOperatorControlEnabled =>
            _settings.IsEventSelected() && (_settings.GetValue<bool?>("RemoteOperatorControlEnabled") ?? false);

        public bool IsGuestControlEnabled =>
            _settings.IsEventSelected() && (_settings.GetValue<bool?>("RemoteGuestControlEnabled") ?? false);

        public bool IsSharedUploadEnabled =>
            _settings.IsEventSelected() && (_settings.GetValue<bool?>("RemoteSharedUploadEnabled") ?? false);

        public event EventHandler? ConnectionChanged;

        /// <summary>Raised when the relay reports guest media as ready.</summary>
        public event EventHandler<GuestMediaReady>? GuestMediaArrived;

        /// <summary>Raised after the shared upload link was rotated on request.</summary>
        public event EventHandler? SharedUploadLinkRotated;

        public void Start()
        {
            // Start is idempotent; a second call would otherwise attach every handler twice.
            if (_started) return;
            _started = true;

            _settings.AnyValueChanged += OnSettingChanged;
            _settings.ExternalSettingsRefreshed += OnSettingsRefreshed;
            _events.CurrentEventChanged += OnEventChanged;

            Registry.StateChanged += (_, _) => SchedulePublish();
            _transport.StateRequested += (_, _) => SchedulePublish();
            _transport.CommandReceived += OnCommandReceived;
            _transport.GuestClaimChanged += (_, claimed) =>
            {
                // Only the first claim records a ticket, and it records the one current at that
                // moment. Tickets created later during the same claim do not change which ticket
                // EndGuestSessionAsync revokes.
                if (claimed && _claimedTicketId == null)
                    _claimedTicketId = _currentTicketId;
                else if (!claimed)
                    _claimedTicketId = null;
                Registry.SetGuestClaimed(claimed);
            };
            _transport.GuestMediaReceived += OnGuestMediaReceived;
            _transport.ConnectionStateChanged += (_, _) =>
            {
                ConnectionChanged?.Invoke(this, EventArgs.Empty);

                // The connection dropped after a successful connect and the transport is not reconnecting
                // on its own - re-evaluate the pipeline after a short delay.
                if (_connectedFor != null && !_transport.IsConnected && !_transport.IsReconnecting)
                    ScheduleEvaluate(TimeSpan.FromSeconds(3));
            };

            // Route tracking - without a registered notifier the active screen is not tracked.
            if ((_routes = _services.GetService<IScreenRouteNotifier>()) is { } routes)
                routes.RouteChanged += OnRouteChanged;
            else
                Trace.WriteLine("[REMOTE] IScreenRouteNotifier not registered - active screen will not be tracked");

            // The first evaluation goes through the same debounce, so the pipeline comes up about
            // 500ms after Start.
            ScheduleEvaluate();
        }

        // ------------------------------------------------------------------
        // Guest / operator ticket API (called by the UI screens)
        // ------------------------------------------------------------------

        private string? _currentTicketId;     // last guest ticket created

        /// <summary>
        /// ID of the ticket the current claimed guest session was created from
        /// (null when no guest session is claimed). EndGuestSessionAsync revokes this
        /// ticket in preference to the current one.
        /// </summary>
        private string? _claimedTicketId;

        /// <summary>
        /// Creates a guest ticket for the given session. Returns null when guest control is off,
        /// the pipeline isn't connected, the server has the guest channel disabled, or the API call
        /// fails - the caller must keep working without remote control.
        /// </summary>
        public async Task<GuestTicketCreateResponse?> CreateGuestTicketAsync(string sessionCloudId, CancellationToken ct)
        {
            var channel = _transport.KioskChannelId;
            var eventId = CurrentEventCloudId();
            if (!IsGuestControlEnabled || !_transport.IsConnected || string.IsNullOrEmpty(channel) || string.IsNullOrEmpty(eventId))
                return null;

            // Checked after the local guards: the relay can have the guest channel disabled even
            // though the local toggle is on.
            if (!_transport.ServerGuestEnabled)
            {
                Trace.WriteLine("[REMOTE] guest ticket: sunucu kanali misafir kapali kaydetti, QR verilmiyor");
                return null;
            }

            try
            {
                var response = await _api.SendPostRequest<GuestTicketCreateRequest, GuestTicketCreateResponse>(
                        "remote/guest/ticket",
                        new GuestTicketCreateRequest
                        {
                            EventCloudId = eventId,
                            KioskChannelId = channel,
                            SessionCloudId = sessionCloudId
                        },
                        TicketTimeoutSeconds)
                    .WaitAsync(ct)
                    .ConfigureAwait(false);

                if (response == null || !response.Success || response.ResultCode != RemoteControlResultCode.Success || string.IsNullOrEmpty(response.GuestUrl))
                {
                    Trace.WriteLine($"[REMOTE] guest ticket rejected code={response?.ResultCode}");
                    return null;
                }

                // Remembered so EndGuestSessionAsync can revoke it when no claim was recorded.
                _currentTicketId = response.TicketId;
                Trace.WriteLine($"[REMOTE] guest ticket created media={response.AllowedMedia} maxVideo={response.MaxVideoSeconds}s");
                return response;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Never surface a technical error to the guest - caller falls back to local-only.
                Trace.WriteLine("[REMOTE] guest ticket failed: " + ex.GetType().Name);
                return null;
            }
        }

        /// <summary>
        /// Ends the current guest session: clears the claim and revokes the claimed ticket,
        /// or the current one when none was claimed.
        /// </summary>
        public async Task EndGuestSessionAsync()
        {
            // The claim is cleared before the revoke is awaited, so the registry shows no guest
            // even if revoking fails; RevokeGuestTicketAsync only logs failures and ignores a null
            // id.
            var ticket = _claimedTicketId ?? _currentTicketId;
            _claimedTicketId = null;
            Registry.SetGuestClaimed(false);
            Trace.WriteLine($"[REMOTE] guest session ended - ticket revoked={ticket != null}");
            await RevokeGuestTicketAsync(ticket).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the operator control link, rotating the token when requested. Returns null while the
        /// feature is off, the pipeline isn't connected or the request fails.
        /// </summary>
        public async Task<OperatorLinkResponse?> GetOperatorLinkAsync(bool rotate, CancellationToken ct)
        {
            var channel = _transport.KioskChannelId;
            if (!IsOperatorControlEnabled || !_transport.IsConnected || string.IsNullOrEmpty(channel))
                return null;

            try
            {
                var response = await _api.SendPostRequest<OperatorLinkRequest, OperatorLinkResponse>(
                        "remote/operator/link",
                        new OperatorLinkRequest { KioskChannelId = channel, Rotate = rotate },
                        TicketTimeoutSeconds)
                    .WaitAsync(ct)
                    .ConfigureAwait(false);

                // An empty link is treated as a rejection even when the call reports success.
                if (response == null || !response.Success || string.IsNullOrEmpty(response.OperatorUrl))
                {
                    Trace.WriteLine($"[REMOTE] operator link rejected code={response?.ResultCode}");
                    return null;
                }

                Trace.WriteLine($"[REMOTE] operator link ok rotate={rotate}");
                return response;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[REMOTE] operator link failed: " + ex.GetType().Name);
                return null;
            }
        }

        /// <summary>
        /// Returns the current shared upload link for this kiosk, rotating on demand. Returns null when
        /// the toggle is off, the pipeline isn't connected, the server has the shared channel disabled,
        /// or the API call fails. Raises SharedUploadLinkRotated after a successful rotation.
        /// </summary>
        public async Task<SharedUploadLinkResponse?> GetSharedUploadLinkAsync(bool rotate, CancellationToken ct)
        {
            var channel = _transport.KioskChannelId;
            if (!IsSharedUploadEnabled || !_transport.IsConnected || string.IsNullOrEmpty(channel))
                return null;

            // Same guard as the guest ticket: the server has the shared channel disabled.
            if (!_transport.ServerSharedUploadEnabled)
            {
                Trace.WriteLine("[REMOTE] shared upload: sunucu kanali kapali kaydetti, QR verilmiyor");
                return null;
            }

            try
            {
                var response = await _api.SendPostRequest<SharedUploadLinkRequest, SharedUploadLinkResponse>(
                        "remote/shared/link",
                        new SharedUploadLinkRequest { KioskChannelId = channel, Rotate = rotate },
                        TicketTimeoutSeconds)
                    .WaitAsync(ct)
                    .ConfigureAwait(false);

                if (response == null || !response.Success || response.ResultCode != RemoteControlResultCode.Success || string.IsNullOrEmpty(response.SharedUploadUrl))
                {
                    Trace.WriteLine($"[REMOTE] shared upload link rejected code={response?.ResultCode}");
                    return null;
                }

                Trace.WriteLine($"[REMOTE] shared upload link ok rotate={rotate} refreshAfter={response.RefreshAfterUtc:O}");
                // Raised only for an explicit rotation, not for a plain fetch of the current link.
                if (rotate)
                    SharedUploadLinkRotated?.Invoke(this, EventArgs.Empty);
                return response;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[REMOTE] shared upload link failed: " + ex.GetType().Name);
                return null;
            }
        }

        public async Task RevokeGuestTicketAsync(string? ticketId)
        {
            // A null or empty id is a no-op. Errors are only logged, so callers can fire this
            // without handling failures.
            if (string.IsNullOrEmpty(ticketId))
                return;

            try
            {
                await _api.SendPostRequest<GuestTicketRevokeRequest, GuestTicketRevokeResponse>(
                    "remote/guest/ticket/revoke",
                    new GuestTicketRevokeRequest { TicketId = ticketId },
                    TicketTimeoutSeconds).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[REMOTE] guest ticket revoke failed: " + ex.GetType().Name);
            }
        }

        // ------------------------------------------------------------------
        // Connection pipeline
        // ------------------------------------------------------------------

        private void OnSettingChanged(object? sender, GalriVio.Client.SettingsLibrary.Models.SettingValueChangedEventArgs e)
        {
            if (e.Key == "RemoteOperatorControlEnabled" || e.Key == "RemoteGuestControlEnabled" || e.Key == "RemoteSharedUploadEnabled")
                ScheduleEvaluate();
        }

        private void OnSettingsRefreshed(object? sender, EventArgs e) => ScheduleEvaluate();

        private void OnEventChanged(object? sender, EventLocalEntity e) => ScheduleEvaluate();

        private void OnRouteChanged(object? sender, string route) => Registry.OnRouteChanged(route);

        private string? CurrentEventCloudId()
        {
            try
            {
                // Any exception from the settings or event lookup counts as "no event", which
                // turns the pipeline off rather than failing the caller.
                return _settings.IsEventSelected() ? _events.CurrentEvent?.CloudId : null;
            }
            catch
            {
                return null;
            }
        }

        private void ScheduleEvaluate()
        {
            ScheduleEvaluate(EvaluateDelay);
        }

        private void ScheduleEvaluate(TimeSpan delay)
        {
            var cts = new CancellationTokenSource();
            // Swapping in a fresh token cancels the previous pending delay, so a burst of triggers
            // collapses into one evaluation after the last one. Only the delay can be cancelled;
            // an evaluation that has already started runs to completion under the gate.
            Interlocked.Exchange(ref _evaluateDebounce, cts)?.Cancel();
            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(delay, cts.Token).ConfigureAwait(false);
                    await EvaluateAsync().ConfigureAwait(false);
                }
                catch (OperationCanceledException) { }
                catch (Exception ex) { Trace.WriteLine("[REMOTE] evaluate failed: " + ex.GetType().Name + " " + ex.Message); }
            });
        }

        private async Task EvaluateAsync()
        {
            // The gate serializes evaluations so disconnect and connect sequences never
            // interleave. Waiting on _life means that after Dispose a queued evaluation throws
            // OperationCanceledException, which the scheduler swallows.
            await _evaluateGate.WaitAsync(_life.Token).ConfigureAwait(false);
            try
            {
                var eventId = CurrentEventCloudId();
                var operatorOn = IsOperatorControlEnabled;
                var guestOn = IsGuestControlEnabled;
                var sharedOn = IsSharedUploadEnabled;
                // The tuple holds the three toggles as well as the event, so flipping any single
                // feature changes it and forces a disconnect and reconnect with the new flags.
                var wanted = !string.IsNullOrEmpty(eventId) && (operatorOn || guestOn || sharedOn)
                    ? (eventId!, operatorOn, guestOn, sharedOn)
                    : ((string, bool, bool, bool)?)null;

                // With nothing wanted, the next time a feature is switched on starts again at the
                // shortest backoff.
                if (wanted == null)
                    _failedAttempts = 0; // nothing wanted - reset the backoff

                // Nothing to do when the target is unchanged and either nothing is wanted or the
                // link is still up. If the target is the same but the transport dropped, this
                // falls through and reconnects.
                if (_connectedFor == wanted && (wanted == null || _transport.IsConnected))
                    return;

                if (_connectedFor != null)
                {
                    await _transport.DisconnectAsync().ConfigureAwait(false);
                    // Cleared before reconnecting, so a failed connect below leaves the service in
                    // the not-connected state and the next evaluation will not try to disconnect
                    // again.
                    _connectedFor = null;
                    Registry.SetGuestClaimed(false);
                    ConnectionChanged?.Invoke(this, EventArgs.Empty);
                }

                if (wanted != null)
                {
                    if (await _transport.ConnectAsync(wanted.Value.Item1, wanted.Value.Item2, wanted.Value.Item3, wanted.Value.Item4, _life.Token).ConfigureAwait(false))
                    {
                        _connectedFor = wanted;
                        _failedAttempts = 0; // connected - reset the backoff
                        SchedulePublish();
                    }
                    else
                    {
                        // Relay unreachable / connect failed: never retry at a fixed cadence - back off
                        // 5s -> 10s -> 20s -> 40s -> 60s and keep re-evaluating in the background;
                        // the kiosk itself keeps working without remote control in the meantime.
                        _failedAttempts++;
                        // Backoff doubles from 5s and is capped at 60s: attempt 1 gives 5s, 2
                        // gives 10s, 3 gives 20s, 4 gives 40s, and attempt 5 gives 5*16=80s,
                        // clamped to 60s. Clamping the exponent at 4 keeps Math.Pow small however
                        // high _failedAttempts climbs.
                        var backoff = TimeSpan.FromSeconds(Math.Min(60, 5 * Math.Pow(2, Math.Min(_failedAttempts - 1, 4))));
                        Trace.WriteLine($"[REMOTE] connect failed (attempt {_failedAttempts}) - retry in {backoff.TotalSeconds:0}s, kiosk keeps running without remote control");
                        ScheduleEvaluate(backoff);
                    }

                    ConnectionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
            finally
            {
                _evaluateGate.Release();
            }
        }

        private void SchedulePublish()
        {
            // While disconnected nothing is scheduled; a successful connect in EvaluateAsync calls
            // SchedulePublish itself, so no state is lost.
            if (!_transport.IsConnected)
                return;

            var cts = new CancellationTokenSource();
            // Same debounce pattern as evaluation, with 150ms. A change during the 2500ms
            // screen-registration hold cancels it and restarts the wait, so one publish can be
            // delayed by up to 2650ms after the last change.
            Interlocked.Exchange(ref _publishDebounce, cts)?.Cancel();
            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(PublishDelay, cts.Token).ConfigureAwait(false);

                    // While the registry awaits a screen registration, hold the publish for a grace period.
                    if (Registry.IsAwaitingScreen)
                        await Task.Delay(ScreenRegistrationGrace, cts.Token).ConfigureAwait(false);

                    await PublishNowAsync(cts.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) { }
            });
        }

        private Task PublishNowAsync(CancellationToken ct)
        {
            var channel = _transport.KioskChannelId;
            // The state is tagged with the event the connection was made for, not the currently
            // selected one, which may already have changed ahead of the next evaluation.
            var eventId = _connectedFor?.EventCloudId;
            if (string.IsNullOrEmpty(channel) || string.IsNullOrEmpty(eventId))
                return Task.CompletedTask;

            return _transport.PublishStateAsync(Registry.BuildState(channel, eventId), ct);
        }

        private void OnCommandReceived(object? sender, RemoteCommand command)
        {
            // Runs off the transport's event thread. A rejected command triggers a republish so
            // the remote side sees the kiosk's actual state.
            _ = Task.Run(async () =>
            {
                var result = await Registry.ExecuteAsync(command, _life.Token).ConfigureAwait(false);
                await _transport.ReportCommandResultAsync(result, _life.Token).ConfigureAwait(false);

                if (!result.Accepted)
                    SchedulePublish();
            });
        }

        private void OnGuestMediaReceived(object? sender, GuestMediaReady media)
        {
            Trace.WriteLine($"[REMOTE] guest media ready type={media.MediaType} shared={media.IsSharedUpload} trim={(media.TrimDurationMs.HasValue ? "kiosk" : "none")}");
            GuestMediaArrived?.Invoke(this, media);
        }

        public void Dispose()
        {
            // Cancelling first makes queued evaluations and in-flight command executions stop
            // before the handlers are detached.
            _life.Cancel();
            _settings.AnyValueChanged -= OnSettingChanged;
            _settings.ExternalSettingsRefreshed -= OnSettingsRefreshed;
            _events.CurrentEventChanged -= OnEventChanged;
            if (_routes != null)
                _routes.RouteChanged -= OnRouteChanged;
        }
    }
}
