/*
 * Code-behind for a Blazor session settings tab. It loads a view model, redraws when that view
 * model or the UI culture changes, lets the user pick a save folder, and may show an injected
 * capture modes section. OnInitialized finds that section, loads the settings and subscribes to
 * two events. Dispose removes both subscriptions, so the two methods must stay paired. Input
 * handlers parse the entered text to integers before writing to the view model.
 */
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Run.Session;
using CommunityToolkit.Maui.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.Devices;
using System.Diagnostics;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Run.Session;

public partial class SessionSettingsMainTab : IDisposable
{
    [Inject]
    IEnumerable<CaptureModesSectionInfo> CaptureModesSections { get; set; } = null!;

    [Inject]
    IAppTelemetry Telemetry { get; set; } = null!;

    [Inject]
    SettingsL10n L10n { get; set; } = null!;

    [Inject]
    ISettingsService SettingsService { get; set; } = null!;

    [Inject]
    SessionSettingsMainViewModel ViewModel { get; set; } = null!;

    [Parameter]
    public bool ShowCaptureModes { get; set; } = true;

    static readonly Dictionary<string, object> _captureModesParams = new()
    {
        ["Source"] = "session_main"
    };

    CaptureModesSectionInfo? _captureModes;
    /// <summary>
    /// Static, so the missing-section trace is written at most once across all instances of this
    /// tab.
    /// </summary>
    static bool _captureModesMissingLogged;

    const string SaveDirectoryKey = "SaveDirectory";

    static readonly bool IsWindows = DeviceInfo.Platform == DevicePlatform.WinUI;

    void ResolveCaptureModesSection()
    {
        // When several sections are registered, the last one is used; an empty sequence gives null
        // and the section is hidden.
        _captureModes = CaptureModesSections.LastOrDefault();

        if (ShowCaptureModes && _captureModes is null && !_captureModesMissingLogged)
        {
            _captureModesMissingLogged = true;
            Trace.WriteLine(
                "[SESSIONTABS] Genel sekme: cekim modlari bolumu kayitli degil " +
                "(AddCaptureSettingsUi cagrilmadi) - bolum gosterilmiyor.");
        }
    }

    async Task OnBrowseDirectoryClicked()
    {
        try
        {
            var result = await FolderPicker.Default.PickAsync(CancellationToken.None);
            // A cancelled dialog or a blank path both make this false, so nothing is saved.
            var picked = result.IsSuccessful && !string.IsNullOrWhiteSpace(result.Folder?.Path);
            if (picked)
            {
                await SettingsService.SaveSettingAsync(SaveDirectoryKey, result.Folder!.Path);
            }

            // "cancelled" is always the negation of "picked", so an unsuccessful result is also
            // reported as a cancel.
            Telemetry.Log("session_save_directory_picked",
                ("picked", picked), ("cancelled", !picked));
        }
        catch
        {
            // Any exception, including one from saving, is swallowed and logged as a cancel.
            Telemetry.Log("session_save_directory_picked",
                ("picked", false), ("cancelled", true));
        }
    }

    protected override void OnInitialized()
    {
        ResolveCaptureModesSection();

        ViewModel.LoadSettings();
        // This subscription and the one below must be undone in Dispose.
        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    void OnCountdownChanged(ChangeEventArgs e)
    {
        // Non-numeric input leaves CountdownValue unchanged.
        if (int.TryParse(e.Value?.ToString(), out var value))
            ViewModel.CountdownValue = value;
    }

    void HandleAutoConfirmChange(ChangeEventArgs e)
    {
        // Unparsable input resets the timeout to 30 instead; for example, an empty box gives 30.
        var value = int.TryParse(e.Value?.ToString(), out var timeout) ? timeout : 30;
        ViewModel.AutoConfirmTimeout = value;
    }

    async void OnViewModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // InvokeAsync runs the redraw on the renderer's context, since the event may be raised
        // from another thread.
        await InvokeAsync(StateHasChanged);
    }

    async void OnCultureChanged()
    {
        await InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
    }
}
