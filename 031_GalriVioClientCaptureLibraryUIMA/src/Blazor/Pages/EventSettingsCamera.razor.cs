/*
 * Code-behind for a Blazor camera settings page that passes UI events to an injected view model
 * and logs telemetry for most user actions. On first render it starts the camera, then starts or
 * initializes a JavaScript frame poller on a canvas or img element, applies a saved transform and
 * enables zoom drag. View model property changes and culture changes trigger re-renders. A shared
 * _disposed flag and a cancellation source tie these steps to the page's lifetime, and
 * DisposeAsync unhooks the events, stops the poller and cleans up the view model.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.CaptureLibrary.Core.Models.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Diagnostics;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.Pages
{
    public partial class EventSettingsCamera : IAsyncDisposable
    {
        [Inject] IAppTelemetry Telemetry { get; set; } = null!;

        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        [Inject] private SettingsL10n L10n { get; set; } = null!;
        [Inject] private EventSettingsCameraViewModel ViewModel { get; set; } = null!;

        // Base ComponentBase CancellationToken desteklemiyor; async çağrıların sayfa terk edildiğinde
        // iptal edilmesi için kendi CTS'imizi tutuyoruz (StartCameraAsync gibi).
        private readonly CancellationTokenSource _startCts = new();
        /// <summary>
        /// Set first thing in DisposeAsync; checked after awaits in OnAfterRenderAsync and at the
        /// top of the event handlers so work for a page that is already gone is dropped.
        /// </summary>
        private bool _disposed;

        // Brightness slider her tick'te upstream'a gider; ardışık drag aboneliklerine
        // 500 ms debounce ile tek telemetri.
        private CancellationTokenSource? _brightnessTelemetryCts;

        protected override void OnInitialized()
        {
            // Handed over before any other view model call, so StartCameraAsync on first render
            // already has it.
            ViewModel.SetJSRuntime(JSRuntime);

            // Both subscriptions are removed in DisposeAsync; without that the handlers would keep
            // pointing at a disposed page.
            ViewModel.PropertyChanged += OnViewModelChanged;
            L10n.CultureChanged += OnCultureChanged;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await ViewModel.StartCameraAsync(_startCts.Token);

                // Dispose during the camera start round-trip happens on the same Blazor
                // sync context, so by the time we resume here _disposed is already true —
                // the check right after this await is what stops us from raising a poller for
                // a page the operator has already left. Without it the poller (and the camera
                // listeners it started) would outlive the page, since nothing else ever stops it.
                if (_disposed)
                {
                    ViewModel.CleanupOwnedResources();
                    return;
                }

                // The preview mode picks which element id the JavaScript poller draws into.
                var targetId = ViewModel.UseCanvasPreview ? "camera-preview-canvas" : "camera-preview-img";
                // Streaming mode needs both the flag and a non-empty URL; otherwise the poller is
                // only initialized on the target element.
                if (ViewModel.UseMjpegStream && !string.IsNullOrEmpty(ViewModel.MjpegStreamUrl))
                    await JSRuntime.InvokeVoidAsync("CameraPoller.start", ViewModel.MjpegStreamUrl, targetId, ViewModel.UseCanvasPreview);
                else
                    await JSRuntime.InvokeVoidAsync("CameraPoller.init", targetId, ViewModel.UseCanvasPreview);

                await ViewModel.ApplySavedTransformAsync();

                // ApplySavedTransformAsync is a second await during which disposal can happen, so
                // this check stops zoom drag from being enabled for a page that has been left.
                if (_disposed)
                    return;

                await ViewModel.EnableZoomDragAsync();
            }
        }

        private Task OnBrightnessChanged(double v)
        {
            // Slider values are rounded to whole numbers, e.g. 7.6 becomes 8; Math.Round defaults
            // to round-half-to-even, so 12.5 becomes 12.
            var brightness = (int)Math.Round(v);
            // The view model is updated on every tick; only the telemetry below is debounced.
            ViewModel.OnBrightnessChanged(brightness);

            // Ardışık drag abonelikleri için debounce: 500 ms sonra tek telemetri.
            _brightnessTelemetryCts?.Cancel();
            // Cancelling the previous source makes its pending delay throw, so only the last tick
            // logs. Ticks at 0, 200 and 400 ms produce one log at about 900 ms.
            _brightnessTelemetryCts?.Dispose();
            _brightnessTelemetryCts = new CancellationTokenSource();
            // Camera and token are captured now so the delayed log reports this tick's camera and
            // is tied to this tick's source, not one that replaces the field later.
            var camera = ViewModel.ConnectedCamera;
            var token = _brightnessTelemetryCts.Token;
            // Fire-and-forget on the thread pool; the handler returns at once and never awaits the
            // log.
            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(500, token);
                    Telemetry.Log("camera_brightness_changed", ("camera_type", camera?.Type.ToString() ?? ""), ("brightness", brightness), ("is_dslr", camera?.IsDslr ?? false));
                }
                catch (OperationCanceledException) { /* debounce yenilendi — skip */ }
                catch (ObjectDisposedException) { /* CTS disposed race */ }
            });
            return Task.CompletedTask;
        }

        private Task HandleResetBrightness()
        {
            // Read before the reset so the log carries the value that was replaced by 0.
            var prev = ViewModel.Brightness;
            ViewModel.OnBrightnessChanged(0);
            Telemetry.Log("camera_brightness_reset",
                ("camera_type", ViewModel.ConnectedCamera?.Type.ToString() ?? ""),
                ("previous_brightness", prev));
            return Task.CompletedTask;
        }

        private void OnFlashEffectToggled(bool enabled)
        {
            Telemetry.Log("camera_flash_effect_toggled",
                ("enabled", enabled),
                ("camera_type", ViewModel.ConnectedCamera?.Type.ToString() ?? ""),
                ("flash_thickness", ViewModel.FlashThickness),
                ("flash_color", ViewModel.FlashColor));
        }

        private void HandleAutoReadToggled(ChangeEventArgs e)
        {
            // A null value counts as false.
            var enabled = (bool)(e.Value ?? false);
            ViewModel.AutoReadDslrEnabled = enabled;
            Telemetry.Log("dslr_auto_read_toggled",
                ("enabled", enabled),
                ("camera_model", ViewModel.ConnectedCamera?.Name ?? ""));
        }

        /// <summary>
        /// "Durumu Oku" butonu — manuel refresh buradan tetiklenir.
        /// </summary>
        private async Task HandleReadStatusClicked()
        {
            // Logged before the refresh, so the values describe the state before the manual read.
            Telemetry.Log("dslr_read_status_clicked",
                ("camera_model", ViewModel.ConnectedCamera?.Name ?? ""),
                ("staged_count", ViewModel.PendingStagedCount),
                ("battery_level", ViewModel.DslrBatteryLevel ?? 0),
                ("power_source", ViewModel.DslrPowerSourceTag),
                ("auto_read_enabled", ViewModel.AutoReadDslrEnabled));
            await ViewModel.RefreshDslrSettingsNowAsync();
        }

        private async Task HandleTakeTestShot()
        {
            await ViewModel.TakeTestShot();
        }

        private async Task HandleAiSuggestion()
        {
            await ViewModel.RequestAiSuggestionAsync();
        }

        private async Task HandleAiRevert()
        {
            await ViewModel.RevertAiChangesAsync();
        }

        private async Task HandleOpenAddCameraModal()
        {
            // Read before the call to record whether a list refresh was already running; the
            // stopwatch spans the whole awaited open.
            var wasBusy = ViewModel.IsRefreshingCameraList;
            var sw = Stopwatch.StartNew();
            await ViewModel.OpenAddCameraModalAsync();
            sw.Stop();
            Telemetry.Log("camera_picker_opened",
                ("current_camera_type", ViewModel.ConnectedCameraTypeTag),
                ("has_gopro_service", ViewModel.HasGoProService),
                ("group_count", ViewModel.AvailableCameraGroups.Count),
                ("gopro_count", ViewModel.GoProCameras.Count),
                ("duration_ms", (int)sw.ElapsedMilliseconds),
                ("was_busy", wasBusy));
        }

        private async Task HandleRefreshCameraList()
        {
            // Same measuring pattern as the picker: busy state before the call, elapsed time of
            // the awaited refresh.
            var wasBusy = ViewModel.IsRefreshingCameraList;
            var sw = Stopwatch.StartNew();
            await ViewModel.RefreshCameraListAsync();
            sw.Stop();
            Telemetry.Log("camera_list_refreshed",
                ("group_count", ViewModel.AvailableCameraGroups.Count),
                ("gopro_count", ViewModel.GoProCameras.Count),
                ("duration_ms", (int)sw.ElapsedMilliseconds),
                ("was_busy", wasBusy));
        }

        private async Task HandleSwitchCamera(string id)
        {
            await ViewModel.SwitchCameraTabAsync(id);
        }

        private async Task HandleScanGoPro()
        {
            await ViewModel.ScanGoProBluetoothAsync();
        }

        private async Task HandleReconnectGoPro()
        {
            await ViewModel.ReconnectGoProAsync();
        }

        /// <summary>
        /// Maps the view model's CSS status class to a color; any unknown class falls back to the
        /// same value as status-gray.
        /// </summary>
        private string GoProStatusColor => ViewModel.GoProStatusCss switch
        {
            "status-gray" => "#9ca3af",
            "status-blue" => "#1e90ff",
            "status-green" => "#22c55e",
            "status-orange" => "#f59e0b",
            "status-red" => "#ef4444",
            _ => "#9ca3af"
        };

        /// <summary>
        /// async void because it is an event handler; the raiser cannot await it, so exceptions are
        /// caught here instead of escaping.
        /// </summary>
        private async void OnViewModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_disposed) return;
            try
            {
                // InvokeAsync runs the re-render on the component's dispatcher, since the event
                // may be raised off the renderer's context.
                await InvokeAsync(StateHasChanged);
            }
            catch
            {
                // Dispose yarışı — CTS/JSRuntime yok edilmiş olabilir.
            }
        }

        /// <summary>
        /// Same re-render path as OnViewModelChanged, triggered when the localization culture
        /// changes.
        /// </summary>
        private async void OnCultureChanged()
        {
            if (_disposed) return;
            try
            {
                await InvokeAsync(StateHasChanged);
            }
            catch
            {
            }
        }

        public async ValueTask DisposeAsync()
        {
            // Set before any await so handlers and the resumed first-render code see the page as
            // disposed.
            _disposed = true;

            // Cancels an in-flight StartCameraAsync; the check after that await then calls
            // CleanupOwnedResources.
            try { _startCts.Cancel(); } catch { }
            // Drops any pending debounced brightness log.
            _brightnessTelemetryCts?.Cancel();
            _brightnessTelemetryCts?.Dispose();

            ViewModel.PropertyChanged -= OnViewModelChanged;
            L10n.CultureChanged -= OnCultureChanged;

            await ViewModel.DisableZoomDragAsync();

            try
            {
                // Failures of the JavaScript call are ignored so the view model cleanup below
                // still runs.
                await JSRuntime.InvokeVoidAsync("CameraPoller.stop");
            }
            catch { }

            ViewModel.Cleanup();
        }
    }
}
