using System;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.InAppLibrary.Localization;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Non-modal connectivity cue: a subtle badge shown while the connectivity service reports that
/// the API backend cannot be reached, the badge is enabled and the device is not in Offline mode.
/// Using it in another place: drop the <c>&lt;NoInternetBadge /&gt;</c> tag into that
/// component's markup.
/// </summary>
public class NoInternetBadge : ComponentBase, IDisposable
{
    [Inject] private IInternetConnectivityService Connectivity { get; set; } = null!;
    [Inject] private ISettingsService Settings { get; set; } = null!;

    private const string ShowKey = "ShowNoInternetBadge";
    private const string TextKey = "NoInternetBadgeText";
    private const string EventModeKey = "EventMode";

    /// <summary>Resource key of the default text, localized via GuestContent.</summary>
    private const string DefaultTextResourceKey = "NoInternet";

    private bool _visible;
    private string? _text;
    private bool _disposed;
    private CancellationTokenSource? _firstProbeCts;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<NoInternetBadgeStyles>(0);
        __builder.CloseComponent();

        if (!_visible)
        {
            return;
        }

        __builder.OpenElement(1, "div");
        __builder.AddAttribute(2, "class", "ak-noinet-badge");
        __builder.AddAttribute(3, "role", "status");
        __builder.AddAttribute(4, "aria-live", "polite");

        // No-wifi glyph rendered as inline SVG.
        __builder.AddMarkupContent(5, "<svg class=\"ak-noinet-icon\" viewBox=\"0 0 24 24\" aria-hidden=\"true\" focusable=\"false\">"
            + "<path d=\"M23.64 7c-.45-.34-4.93-4-11.64-4-1.5 0-2.89.19-4.15.48L18.18 13.8 23.64 7zm-6.6 8.22L3.27 1.44 2 2.72l2.05 2.06C1.91 5.76.59 6.82.36 7l11.63 14.49.01.01.01-.01 3.9-4.86 3.32 3.32 1.27-1.27-3.46-3.46z\"></path>"
            + "</svg>");

        if (!string.IsNullOrWhiteSpace(_text))
        {
            __builder.OpenElement(6, "span");
            __builder.AddContent(7, _text);
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Subscribing before the first Recompute means a change between the two is not lost. No
        // StateHasChanged is needed here because the first render follows.
        Connectivity.ConnectivityChanged += OnConnectivityChanged;
        Settings.AnyValueChanged += OnSettingChanged;
        Recompute();
        System.Diagnostics.Trace.WriteLine($"[NOINET] başladı: görünür={_visible}, bağlı={Connectivity.IsConnected}, ilk-kontrol={Connectivity.IsStartedWorking}, etkinlik={EventModeText()}, ayar={IsEnabled()}");

        // While the first connectivity check has not completed, poll until it has and refresh once.
        if (!Connectivity.IsStartedWorking)
        {
            _firstProbeCts = new CancellationTokenSource();
            _ = WaitForFirstProbeAsync(_firstProbeCts.Token);
        }
    }

    private async Task WaitForFirstProbeAsync(CancellationToken ct)
    {
        try
        {
            // Nothing here raises an event when IsStartedWorking turns true, so it is polled every
            // 250 ms. Task.Delay throws on cancellation, which ends the loop in the catch below.
            while (!Connectivity.IsStartedWorking)
            {
                await Task.Delay(250, ct);
            }

            await InvokeAsync(Refresh);
        }
        catch (OperationCanceledException)
        {
            // Component disposed before the first check completed.
        }
    }

    private void OnConnectivityChanged(object? sender, bool isConnected)
    {
        // May arrive off the UI thread; marshal and let Recompute() decide about StateHasChanged.
        _ = InvokeAsync(Refresh);
    }

    private void OnSettingChanged(object? sender, SettingValueChangedEventArgs e)
    {
        if (e.Key == ShowKey || e.Key == TextKey || e.Key == EventModeKey)
        {
            _ = InvokeAsync(Refresh);
        }
    }

    private void Refresh()
    {
        // Refresh is queued through InvokeAsync and can run after Dispose.
        if (this._disposed)
        {
            return;
        }

        if (this.Recompute())
        {
            this.StateHasChanged();
        }
    }

    private bool Recompute()
    {
        bool enabled = IsEnabled();
        bool eventModeOffline = Settings.GetValue<EventModeSetting>(EventModeKey) == EventModeSetting.Offline;
        // The badge stays hidden until the first check has completed, whatever IsConnected reports
        // before then.
        bool firstProbeDone = Connectivity.IsStartedWorking;
        bool connected = Connectivity.IsConnected;

        // Eğer internet varsa rozeti ASLA gösterme.
        // Sadece internet yoksa rozeti gösterebiliriz.
        bool visible = enabled && !eventModeOffline && firstProbeDone && !connected;
        // While hidden the old text is kept, so hiding counts as a single change and the text is
        // resolved only when shown.
        string? newText = visible ? ResolveText() : this._text;
        // Re-render only when visibility or text actually changes.
        bool changed = visible != this._visible || !string.Equals(newText, this._text, StringComparison.Ordinal);

        if (visible != this._visible)
        {
            System.Diagnostics.Trace.WriteLine($"[NOINET] rozet {(visible ? "GÖRÜNDÜ" : "gizlendi")} (bağlı={connected}, ilk-kontrol={firstProbeDone}, etkinlik={(eventModeOffline ? "Offline" : "Online")}, ayar={enabled})");
        }

        this._visible = visible;
        this._text = newText;
        return changed;
    }

    private bool IsEnabled()
    {
        // An unset ShowNoInternetBadge means enabled.
        return Settings.GetValue<bool?>(ShowKey) ?? true;
    }

    private string EventModeText()
    {
        return Settings.GetValue<EventModeSetting>(EventModeKey).ToString();
    }

    private string ResolveText()
    {
        // A configured value wins over the localized default.
        string? configured = Settings.GetValue<string>(TextKey);
        // Any non-null configured value wins, even an empty one; the badge then shows the icon
        // without text.
        if (configured is not null)
        {
            return configured;
        }

        return GuestContent.Get(DefaultTextResourceKey, LocalizationLibrary.UI.MAUI.Services.LocalizationService.Instance?.Culture);
    }

    public void Dispose()
    {
        // Set first so that Refresh calls still queued do nothing.
        this._disposed = true;
        Connectivity.ConnectivityChanged -= OnConnectivityChanged;
        Settings.AnyValueChanged -= OnSettingChanged;

        try
        {
            // Cancelling ends the polling loop started in OnInitialized.
            _firstProbeCts?.Cancel();
        }
        catch
        {
            // Already disposed / faulted — nothing to cancel.
        }
        _firstProbeCts?.Dispose();
    }
}
