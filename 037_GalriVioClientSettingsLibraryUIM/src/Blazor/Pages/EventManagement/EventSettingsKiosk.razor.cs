/*
 * Renders the kiosk options: a 4-digit PIN, run on startup (WinUI and Mac Catalyst only), sync
 * while running, a session timeout, touch to start, and an optional credit limit. Edits go to
 * EventSettingsKioskViewModel, and telemetry is logged for PIN changes and for both toggle
 * switches. OnInitialized seeds the PIN helper key, loads settings, and subscribes to view model
 * and culture changes so the panel re-renders. Dispose unsubscribes but leaves the view model
 * undisposed.
 */
using System;
using System.ComponentModel;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.EventManagement;
using Microsoft.AspNetCore.Components;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Models;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using Microsoft.Maui.Devices;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.EventManagement;

public partial class EventSettingsKiosk : ComponentBase, IDisposable
{
    [Inject]
    private IAppTelemetry Telemetry { get; set; } = null!;
    [Inject] private ToastService Toast { get; set; } = null!;
    [Inject] private SettingsL10n L10n { get; set; } = null!;
    [Inject] private EventSettingsKioskViewModel ViewModel { get; set; } = null!;

    [Parameter] public bool ShowEventCreditLimit { get; set; } = true;
    [Parameter] public string RunOnStartupDescTextKey { get; set; } = "RunOnStartupSubtitleGeneric";
    [Parameter] public string SyncChangesDescTextKey { get; set; } = "SyncChangesWhileRunningDescGeneric";
    [Parameter] public string TouchToStartDescTextKey { get; set; } = "TouchToStartDescGeneric";

    [Parameter]
    public string TextResource { get; set; }

    /// <summary>
    /// Evaluated once per process from the device platform.
    /// </summary>
    private static readonly bool SupportsRunOnStartup =
        DeviceInfo.Platform == DevicePlatform.WinUI ||
        DeviceInfo.Platform == DevicePlatform.MacCatalyst;

    /// <summary>
    /// Every platform except Mac Catalyst gets "Windows".
    /// </summary>
    private static readonly string StartupOsName =
        DeviceInfo.Platform == DevicePlatform.MacCatalyst ? "macOS" : "Windows";

    /// <summary>
    /// The text is looked up by the parameter key and resource, and every "{0}" is then replaced
    /// with the OS name, e.g. "macOS" on Mac Catalyst.
    /// </summary>
    private string RunOnStartupDesc() =>
        L10n.Text(RunOnStartupDescTextKey, TextResource).Replace("{0}", StartupOsName);

    protected override void OnInitialized()
    {
        // Seeded before LoadSettings, so any helper text that LoadSettings assigns replaces this
        // key.
        ViewModel.PinHelperText = "PinCharactersRequired";
        ViewModel.LoadSettings();
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    private void OnSessionTimeoutToggled(bool value)
    {
        ViewModel.SessionTimeoutEnabled = value;
    }

    private void OnTimeoutSecondsChanged(ChangeEventArgs e)
    {
        // A null change value falls back to "300". Any other text is stored as entered.
        ViewModel.SessionTimeoutSeconds = e.Value?.ToString() ?? "300";
    }

    private void OnCreditChanged(ChangeEventArgs e)
    {
        // Non-numeric or negative input is dropped and the previous limit is kept: "abc" or "-3"
        // change nothing, while "12" sets 12.
        if (int.TryParse(e.Value?.ToString(), out var val) && val >= 0)
        {
            ViewModel.MaxCreditsLimit = val;
        }
    }

    private string GetPinHelperText()
    {
        var text = ViewModel.PinHelperText;
        // Only these two keys are localized. Any other helper text is shown verbatim.
        if (text == "PinCharactersRequired" || text == "PinSet")
            return L10n[text];
        return text;
    }

    private void OnPinValidate(string value)
    {
        // The error state from before validation makes a failure count only on the change from
        // valid to invalid.
        var wasValid = !ViewModel.PinHasError;
        ViewModel.ValidatePin(value);
        var len = value?.Length ?? 0;
        // If the state was valid and ValidatePin now flags "12", both events are logged with
        // length 2 and a toast appears. Staying in error logs nothing new, and an empty value
        // never counts as a failure.
        var isValidationFailure = ViewModel.PinHasError && wasValid && !string.IsNullOrEmpty(value);
        if (len == 4 || isValidationFailure)
            Telemetry.Log("kiosk_pin_changed", ("pin_length", len), ("has_error", ViewModel.PinHasError));
        if (isValidationFailure)
        {
            Telemetry.Log("kiosk_pin_validation_failed", ("pin_length", len));
            Toast.Show(L10n["PinMustBe4Digits"], type: ToastType.Warning);
        }
    }

    private void OnRunOnStartupToggled(bool enabled)
    {
        // Only records telemetry and leaves the view model unchanged.
        Telemetry.Log("run_on_startup_toggled", ("enabled", enabled));
    }

    private void OnSyncWhileRunningToggled(bool enabled)
    {
        Telemetry.Log("sync_while_running_toggled", ("enabled", enabled));
    }

    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
    }
}
