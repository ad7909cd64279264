using System.Diagnostics;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Components;

public partial class ProgressComponent : IDisposable
{
    [Inject] private SettingsL10n L10n { get; set; } = null!;
    [Inject] private BlazorMediaHelperService MediaHelper { get; set; } = null!;

    [Parameter] public ProcessResult? Result { get; set; }

    /// <summary>Raised when the user clicks "View media". Parent handles scroll/expand logic.</summary>
    [Parameter] public EventCallback OnViewMedia { get; set; }

    private ProcessResult? _boundResult;
    private bool _isStarted;
    private bool _isCompleted;
    private double _progress;
    private string? _displayName;
    private string? _imageSrc;
    private CancellationTokenSource? _cts;

    protected override void OnParametersSet()
    {
        // Same instance: keep the current subscriptions and loop, since rebinding would restart
        // the timed bar from zero.
        if (ReferenceEquals(_boundResult, Result))
        {
            return;
        }

        Unbind();

        _boundResult = Result;
        _imageSrc = null; // reset image so it gets reloaded for the new output

        // Bind returns early for a null Result, so the name is cleared here.
        _displayName = Result?.Name;

        Bind();
    }

    private void Bind()
    {
        if (_boundResult is null) return;

        _isStarted = _boundResult.Started;
        _isCompleted = _boundResult.Completed;
        _progress = _boundResult.Progress;
        _displayName = _boundResult.Name;

        if (_isCompleted)
        {
            // Completed implies started, so the markup takes the complete branch. No events are
            // subscribed for a finished job.
            _isStarted = true;
            // PreviewImageCloudId may arrive after ProcessCompleted fires, so
            // always attempt to load the image when we are already completed.
            TryLoadImage();
            return;
        }

        _boundResult.ProcessCompleted += OnProcessCompleted;
        _boundResult.InputUploadChanged += OnInputUploadChanged;

        if (_isStarted)
        {
            // Already started (e.g. component mounted late).
            StartProgressLoop();
        }
        else
        {
            _boundResult.ProcessStarted += OnProcessStarted;
            // Keep refreshing the UI while waiting in the pre-start phase so the
            // "X outputs behind" label stays current as the queue drains.
            StartPreStartLabelLoop();
        }
    }

    private void StartPreStartLabelLoop()
    {
        // Both loops share _cts, so starting one stops the other and only one loop writes state at
        // a time.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var token = _cts.Token;

        _ = Task.Run(async () =>
        {
            while (!token.IsCancellationRequested && _boundResult is { Started: false })
            {
                await InvokeAsync(StateHasChanged);
                try { await Task.Delay(1_000, token); }
                catch (TaskCanceledException) { break; }
            }
        }, token);
    }

    private void Unbind()
    {
        _cts?.Cancel();
        _cts = null;

        if (_boundResult is null) return;
        _boundResult.ProcessStarted -= OnProcessStarted;
        _boundResult.ProcessCompleted -= OnProcessCompleted;
        _boundResult.InputUploadChanged -= OnInputUploadChanged;
        _boundResult = null;
    }

    /// <summary>
    /// InvokeAsync puts the render on the component's dispatcher, whatever thread raises the event.
    /// </summary>
    private void OnInputUploadChanged(object? sender, EventArgs e) =>
        InvokeAsync(StateHasChanged);

    private void OnProcessStarted(object? sender, EventArgs e)
    {
        _isStarted = true;
        StartProgressLoop();
        InvokeAsync(StateHasChanged);
    }

    private void OnProcessCompleted(object? sender, EventArgs e)
    {
        // Stops the timed loop so it no longer advances the bar, then pins the bar at full.
        _cts?.Cancel();
        _isStarted = true;
        _isCompleted = true;
        _progress = 1.0;
        TryLoadImage();
        InvokeAsync(StateHasChanged);
    }

    private void TryLoadImage()
    {
        // Skip if already loaded or cloud ID not yet available.
        if (!string.IsNullOrEmpty(_imageSrc) || _boundResult is null) return;

        var cloudId = _boundResult.PreviewImageCloudId;
        if (string.IsNullOrEmpty(cloudId)) return;

        var src = MediaHelper.GetPreviewThumbnailSrcByCloudId(cloudId);
        if (string.IsNullOrEmpty(src)) return;

        _imageSrc = src;
        InvokeAsync(StateHasChanged);
    }

    private void StartProgressLoop()
    {
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        var token = _cts.Token;

        _ = Task.Run(() => RunProgressLoopAsync(token), token);
    }

    private async Task RunProgressLoopAsync(CancellationToken ct)
    {
        if (_boundResult is null) return;

        // Estimated wall-clock seconds remaining, based on how far the job is
        // already along when the component begins tracking.
        var remainingSeconds = _boundResult.EstimatedGenerationTimeSeconds * (1.0 - _boundResult.Progress);

        // E.g. an estimate of 60 s at Progress 0.25 gives 45000 ms. A zero or negative value
        // leaves _progress at its bound value for the whole loop.
        var startMs = Math.Max(0.0, remainingSeconds * 1000.0);

        // Wall-clock stopwatch so progress is timed independently
        // of how long InvokeAsync / UI rendering takes.
        var sw = Stopwatch.StartNew();

        while (!ct.IsCancellationRequested)
        {
            var elapsedMs = sw.ElapsedMilliseconds;

            if (startMs > 0)
            {
                var remainingMs = startMs - elapsedMs;
                // Measures only the tracked span. With startMs 45000, 15000 ms elapsed gives 1 -
                // 30000/45000 ≈ 0.33. Past the estimate it adds 0.01 per tick, about 0.1 per
                // second, and never goes above 0.95; only completion sets 1.0.
                _progress = remainingMs > 0
                    ? 1.0 - (remainingMs / startMs)
                    : Math.Min(_progress + 0.01, 0.95); // slow creep past estimate
            }

            if (string.IsNullOrEmpty(_imageSrc))
            {
                TryLoadImage();
            }

            // Keep queue-position label current while waiting for outputs.
            if (_boundResult is not null)
                _displayName = _boundResult.Name;

            await InvokeAsync(StateHasChanged);

            // Refresh at ~10 fps.
            try { await Task.Delay(100, ct); }
            catch (TaskCanceledException) { break; }
        }
    }

    /// <summary>
    /// Stops the loop and detaches the handlers so the result no longer calls into a disposed
    /// component.
    /// </summary>
    public void Dispose() => Unbind();
}
