using System.Diagnostics;
using System.Net;
using System.Net.Http;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.RealtimeLibrary.Interfaces;
using GalriVio.Client.RealtimeLibrary.Models;
using Microsoft.AspNetCore.SignalR.Client;

namespace GalriVio.Client.RealtimeLibrary.Services;

/// <summary>
/// IRealtimeConnection over a SignalR HubConnection. Every attempt builds a new hub on the API
/// client's active host with its standard headers, so a host that fails is reported to the API
/// client and the next attempt follows its failover.
/// </summary>
public sealed class RealtimeConnection : IRealtimeConnection
{
    /// <summary>
    /// Waits before each retry, the same schedule as SignalR's automatic reconnect. After the
    /// last one the connection gives up and is Disconnected, so its owner decides what follows.
    /// </summary>
    private static readonly TimeSpan[] RetryDelays =
    {
        TimeSpan.Zero,
        TimeSpan.FromSeconds(2),
        TimeSpan.FromSeconds(10),
        TimeSpan.FromSeconds(30)
    };

    private readonly IApiClientService _api;
    private readonly string _path;
    private readonly RealtimeConnectionOptions _options;
    private readonly List<Action<HubConnection>> _handlers = new();
    private readonly object _gate = new();
    private readonly CancellationTokenSource _life = new();
    private HubConnection? _hub;
    private string? _baseUrl;
    private bool _disposed;

    public RealtimeConnection(IApiClientService api, string path, RealtimeConnectionOptions options)
    {
        _api = api;
        _path = path;
        _options = options;
    }

    public RealtimeConnectionState State { get; private set; }

    public string? ConnectedBaseUrl => State == RealtimeConnectionState.Connected ? _baseUrl : null;

    public event EventHandler<RealtimeStateChangedEventArgs>? StateChanged;

    public void On<T>(string methodName, Action<T> handler)
    {
        AddHandler(hub => hub.On(methodName, handler));
    }

    public void On(string methodName, Func<Task> handler)
    {
        AddHandler(hub => hub.On(methodName, handler));
    }

    private void AddHandler(Action<HubConnection> attach)
    {
        // Kept so every hub built for a later attempt gets the same handlers.
        lock (_gate)
        {
            _handlers.Add(attach);
            if (_hub is { } hub)
                attach(hub);
        }
    }

    public async Task StartAsync(CancellationToken ct)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        if (State != RealtimeConnectionState.Disconnected)
            return;

        SetState(RealtimeConnectionState.Connecting, "start");

        using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, _life.Token);
        var error = await TryConnectAsync("started", linked.Token).ConfigureAwait(false);
        if (error is null || _life.IsCancellationRequested)
            return;

        if (ct.IsCancellationRequested)
        {
            SetState(RealtimeConnectionState.Disconnected, "cancelled");
            throw new OperationCanceledException(ct);
        }

        // The first attempt failed: the retries run in the background and the caller goes on.
        _ = RetryAsync(error, "start failed");
    }

    public Task SendAsync(string methodName, object payload, CancellationToken ct)
    {
        var hub = _hub;
        if (hub is null || State != RealtimeConnectionState.Connected)
            throw new InvalidOperationException("The realtime connection is not connected.");

        return hub.SendAsync(methodName, payload, ct);
    }

    /// <summary>
    /// One attempt on the active host. Returns null when connected (or disposed meanwhile),
    /// otherwise the failure.
    /// </summary>
    private async Task<Exception?> TryConnectAsync(string reason, CancellationToken ct)
    {
        var baseUrl = _api.ActiveBaseUrl;
        _baseUrl = baseUrl;
        HubConnection? hub = null;
        try
        {
            hub = Build(baseUrl);
            await hub.StartAsync(ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            if (hub is not null)
                await hub.DisposeAsync().ConfigureAwait(false);

            // Cancellation and answers such as 401 say nothing about the host.
            if (!ct.IsCancellationRequested && IsHostFailure(ex) && !string.IsNullOrEmpty(baseUrl))
                _api.ReportHostUnreachable(baseUrl);

            Trace.WriteLine($"[REALTIME] connect failed host={baseUrl ?? "-"} error={ex.GetType().Name}");
            return ex;
        }

        bool keep;
        lock (_gate)
        {
            // Disposed while the hub was starting: nothing may stay open.
            keep = !_disposed;
            if (keep)
                _hub = hub;
        }

        if (!keep)
        {
            await hub.DisposeAsync().ConfigureAwait(false);
            return null;
        }

        hub.Closed += error => OnClosedAsync(hub, error);
        SetState(RealtimeConnectionState.Connected, reason);
        return null;
    }

    private HubConnection Build(string baseUrl)
    {
        // Composed like the API client's own requests: the path is relative to the base.
        var url = new Uri(new Uri(baseUrl), _path);

        var headers = new Dictionary<string, string>(_api.GetStandardHeaders(), StringComparer.OrdinalIgnoreCase);
        if (_options.Headers is { } extra)
        {
            foreach (var (key, value) in extra)
                headers[key] = value;
        }

        var hub = new HubConnectionBuilder()
            .WithUrl(url, o =>
            {
                foreach (var (key, value) in headers)
                    o.Headers[key] = value;
            })
            .Build();

        lock (_gate)
        {
            foreach (var attach in _handlers)
                attach(hub);
        }

        return hub;
    }

    private Task OnClosedAsync(HubConnection hub, Exception? error)
    {
        lock (_gate)
        {
            // A hub that was replaced or stopped on purpose.
            if (_disposed || !ReferenceEquals(_hub, hub))
                return Task.CompletedTask;
            _hub = null;
        }

        _ = hub.DisposeAsync().AsTask();

        // A close without error is the server's own decision: no retry.
        if (error is null)
        {
            SetState(RealtimeConnectionState.Disconnected, "closed by server");
            return Task.CompletedTask;
        }

        _ = RetryAsync(error, "connection lost");
        return Task.CompletedTask;
    }

    private async Task RetryAsync(Exception error, string reason)
    {
        for (var attempt = 0; attempt < RetryDelays.Length; attempt++)
        {
            SetState(RealtimeConnectionState.Reconnecting, attempt == 0 ? reason : "retry failed", RetryDelays[attempt], error);
            try
            {
                await Task.Delay(RetryDelays[attempt], _life.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            var failure = await TryConnectAsync("reconnected", _life.Token).ConfigureAwait(false);
            if (failure is null || _life.IsCancellationRequested)
                return;
            error = failure;
        }

        SetState(RealtimeConnectionState.Disconnected, "gave up", error: error);
    }

    /// <summary>
    /// Like the API client's failover: no answer, a timeout or a 5xx count against the host;
    /// other HTTP answers (401, 404, ...) do not.
    /// </summary>
    private static bool IsHostFailure(Exception ex)
    {
        return ex is not HttpRequestException { StatusCode: { } status }
            || (int)status >= 500
            || status == HttpStatusCode.RequestTimeout;
    }

    private void SetState(RealtimeConnectionState state, string reason, TimeSpan? nextAttemptIn = null, Exception? error = null)
    {
        RealtimeConnectionState old;
        lock (_gate)
        {
            if (_disposed && state != RealtimeConnectionState.Disconnected)
                return;
            old = State;
            State = state;
        }

        StateChanged?.Invoke(this, new RealtimeStateChangedEventArgs(old, state, reason, _baseUrl, nextAttemptIn, error));
    }

    public async ValueTask DisposeAsync()
    {
        HubConnection? hub;
        lock (_gate)
        {
            if (_disposed)
                return;
            _disposed = true;
            hub = _hub;
            _hub = null;
        }

        // Ends a retry wait or an attempt in progress.
        _life.Cancel();

        if (hub is not null)
            await hub.DisposeAsync().ConfigureAwait(false);

        if (State != RealtimeConnectionState.Disconnected)
            SetState(RealtimeConnectionState.Disconnected, "stopped");
    }
}
