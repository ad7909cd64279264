/*
 * Runs an inactivity countdown while IsRunning is true and raises OnTimedOut when the countdown
 * expires; user activity reported from JS through OnUserActivity restarts it. The duration, the
 * on/off state and the bar's gradient are read from settings at start and reread on
 * AnyValueChanged. OnAfterRenderAsync reacts to changes in IsRunning by starting or stopping the
 * timer and attaching or detaching the JS hook, using a DotNetObjectReference created on first
 * render. DisposeAsync unsubscribes from settings, cancels the countdown and detaches the hook.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using GalriVio.Client.SettingsLibrary.Interfaces;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;

public partial class TimeoutBar : ComponentBase, IAsyncDisposable
{
    /// <summary>JS temas/geçiş saati kontrolü — Hook: TimeoutBar.attach/detach.</summary>
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private ISettingsService SettingsService { get; set; } = null!;

    // Defaults — InitWebView.SettingsService eğer "SessionTimeoutEnabled" / "TimeInSeconds"
    // önceden set etmemişse (örneğin BootstrapSettingsAsync henüz settings.json'dan ham
    // özellikleri okumamışsa) kullanılır. Daha önce burada runtime'da `Set(...)` da
    // çalıştırılıyordu — MAUI Preferences'a yazıp yazma her çağrıda disk I/O'suydu
    // ve bu Booth akışında config edilmiş olanı ezerdi.
    private int _durationSeconds = 300;
    private bool _isEnabled = true;

    [Parameter] public bool IsRunning { get; set; }
    [Parameter] public EventCallback OnTimedOut { get; set; }

    private CancellationTokenSource? _cts;
    /// <summary>
    /// Incremented on every restart, so each countdown gets a new value.
    /// </summary>
    private int _animKey;
    /// <summary>
    /// The last IsRunning value acted on; comparing against it makes start and stop happen once per
    /// change rather than on every render.
    /// </summary>
    private bool _wasRunning;

    // Primary control: AccentDaima (en yüksek ağırlık) → ApplicationPrimaryColor (#B692F6, lavender).
    // NOT var(--booth-primary) önceki sürümde burada kullanılıyordu — viewer'ın palet
    // set'i aktifken --booth-primary=#1B3A5C (mavi) olduğundan bar mavi görünüyordu. Viewer-side
    // brand paleti: Photobooth.Viewer.Blazor.<Ürün> parent set'i — operatör bunu elle değiştiremez.
    // Tüketici katmanı inline hex'i override edebilir (smoke test, single-brand operatörler).
    private string _accentGradient = "linear-gradient(90deg,#F9A8D4,#B692F6)";
    private bool _jsAttached;
    private DotNetObjectReference<TimeoutBar>? _selfRef;

    protected override void OnInitialized()
    {
        // A missing SessionTimeoutEnabled reads as null and falls back to enabled.
        _isEnabled = SettingsService.GetValue<bool?>("SessionTimeoutEnabled") ?? true;
        // Zero or a negative value keeps the current duration; for example, 0 leaves 300 seconds.
        var seconds = SettingsService.GetValue<int>("TimeInSeconds");
        if (seconds > 0)
            _durationSeconds = seconds;

        _accentGradient = BuildAccentGradient();

        SettingsService.AnyValueChanged += OnSettingChanged;
    }

    private string BuildAccentGradient()
    {
        var primary = LoadColorEntry("UIColorsPrimary");
        var secondary = LoadColorEntry("UIColorsSecondary");

        // Bar shrinks horizontally — gradient stops pink (secondary) → purple (primary).
        // Defaults mirror ApplicationPrimaryColor / ApplicationSecondaryColor in BootstrapSettingsAsync:
        //  secondary: #F9A8D4 (pink), primary: #B692F6 (lavender).
        var secondaryHex = secondary?.Color1 ?? "#F9A8D4";
        var primaryHex = primary?.Color1 ?? "#B692F6";

        // Example: with no stored colors this returns linear-gradient(135deg, #F9A8D4, #B692F6),
        // replacing the 90deg value from the field initializer.
        return $"linear-gradient(135deg, {secondaryHex}, {primaryHex})";
    }

    private GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry? LoadColorEntry(string key)
    {
        try
        {
            // Any exception while reading or converting the entry falls back to null, so that
            // color uses its default hex.
            return SettingsService.GetValue<GalriVio.UserDataLibrary.Core.Models.SettingsEntry.ColorSettingEntry?>(key);
        }
        catch
        {
            return null;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Created on first render, before any attach; EnsureJsAttachedAsync does nothing while
            // this is null.
            _selfRef = DotNetObjectReference.Create(this);
        }

        if (IsRunning != _wasRunning)
        {
            _wasRunning = IsRunning;
            // When timeouts are disabled, a change of IsRunning to true takes the stop path, so
            // neither the timer nor the JS hook runs.
            if (IsRunning && _isEnabled)
            {
                RestartTimer();
                await EnsureJsAttachedAsync();
            }
            else
            {
                StopTimer();
                await DetachJsAsync();
            }
            // After this re-render, _wasRunning equals IsRunning, so the next OnAfterRenderAsync
            // skips this block and no loop occurs.
            await InvokeAsync(StateHasChanged);
        }
    }

    private void RestartTimer()
    {
        // Cancelling the previous source makes its pending Delay throw, so only the newest
        // countdown can fire.
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        _animKey++;

        var token = _cts.Token;
        var duration = TimeSpan.FromSeconds(_durationSeconds);

        // The countdown runs off the renderer, and InvokeAsync brings the callback back onto the
        // component's dispatcher.
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(duration, token);
                // Checked again after the delay in case cancellation arrived just as the delay
                // finished.
                if (!token.IsCancellationRequested)
                    await InvokeAsync(async () =>
                    {
                        if (OnTimedOut.HasDelegate)
                            await OnTimedOut.InvokeAsync();
                    });
            }
            catch (TaskCanceledException) { }
            catch (OperationCanceledException) { }
        });
    }

    private void StopTimer()
    {
        _cts?.Cancel();
        // Set to null so later Cancel calls through the null-conditional do nothing.
        _cts = null;
    }

    private async Task EnsureJsAttachedAsync()
    {
        if (_jsAttached || _selfRef == null) return;
        try
        {
            await JS.InvokeVoidAsync("TimeoutBar.attach", _selfRef);
            // Set only after a successful call, so a failed attach is tried again on the next
            // start.
            _jsAttached = true;
        }
        catch
        {
            // JS yoksa (header/wrapper JS injection eksik) sessizce geç; süre yine de işler,
            // sadece reset olmaz. Demo entegrasyonu için JS yüklendiğini doğrula.
        }
    }

    private async Task DetachJsAsync()
    {
        if (!_jsAttached) return;
        try { await JS.InvokeVoidAsync("TimeoutBar.detach"); } catch { }
        // Cleared even when the detach call throws, so a later start can attach again.
        _jsAttached = false;
    }

    [JSInvokable]
    public void OnUserActivity()
    {
        // Activity outside a running, enabled session is ignored, so JS events that arrive after a
        // stop do not restart the countdown.
        if (!IsRunning || !_isEnabled) return;
        RestartTimer();
        _ = InvokeAsync(StateHasChanged);
    }

    private void OnSettingChanged(object? s, GalriVio.Client.SettingsLibrary.Models.SettingValueChangedEventArgs e)
    {
        var k = e.Key;
        var isSession = k == "SessionTimeoutEnabled" || k == "TimeInSeconds";
        var isColor = k == "UIColorsPrimary" || k == "UIColorsSecondary";
        if (!isSession && !isColor) return;

        if (isSession)
        {
            _isEnabled = SettingsService.GetValue<bool?>("SessionTimeoutEnabled") ?? true;
            var seconds = SettingsService.GetValue<int>("TimeInSeconds");
            if (seconds > 0) _durationSeconds = seconds;
            // While running, a session setting change restarts the countdown at the full new
            // duration; otherwise the countdown stops.
            if (IsRunning && _isEnabled) RestartTimer();
            else StopTimer();
        }

        if (isColor)
        {
            _accentGradient = BuildAccentGradient();
        }

        // Fire-and-forget, because this event handler is synchronous and may be raised off the
        // component's dispatcher.
        _ = InvokeAsync(StateHasChanged);
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribing first keeps a setting change during disposal from restarting the timer.
        SettingsService.AnyValueChanged -= OnSettingChanged;
        StopTimer();
        await DetachJsAsync();
        _selfRef?.Dispose();
    }
}
