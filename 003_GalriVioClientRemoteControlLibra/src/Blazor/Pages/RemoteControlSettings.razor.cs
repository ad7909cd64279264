/*
 * Remote-control settings page. It renders cards for the operator-control switch, the operator
 * link QR with a new-link button, the guest-control switch, an optional shared-upload switch with
 * its own new-link button, and a status line. The switches are SwitchSettingComponent instances
 * bound to setting keys. Which sections and buttons appear is read from RemoteControlService and
 * RemoteControlUiOptions on each render. The operator link is fetched on init and again on every
 * connection change, then turned into a black-on-white QR data URI. The layout title and subtitle
 * follow culture changes, and Dispose cancels pending calls and unhooks both events.
 */
using GalriVio.Client.BarcodeLibrary.Services;
using GalriVio.Client.RemoteControlLibrary.Services;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Styles.Pages;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.RemoteControlLibrary.Core.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using static System.Convert;

namespace GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Pages;

/// <summary>
/// "Remote control" settings section (route <c>/remotecontrol</c>): operator link QR,
/// guest control, shared upload link and connection status.
/// </summary>
[Route("/remotecontrol")]
public partial class RemoteControlSettings : ComponentBase, IDisposable
{
    /// <summary>
    /// Cancelled in Dispose so link requests still running after the page closes end quietly.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Data URI of the operator link QR. When it is null, the page shows the "link off" text in its
    /// place.
    /// </summary>
    private string? _operatorQr;
    /// <summary>
    /// Set while a rotate call runs, and bound to the disabled attribute of every button drawn by
    /// AddButton.
    /// </summary>
    private bool _busy;

    [Inject] private SettingsL10n L10n { get; set; } = default!;
    [Inject] private RemoteControlUiOptions Options { get; set; } = default!;
    [Inject] private RemoteControlService Remote { get; set; } = default!;
    [Inject] private SettingsLayoutViewModel Layout { get; set; } = default!;

    /// <summary>
    /// Each helper wraps its output in a region, so its own sequence numbers can restart at 0
    /// without clashing with the page's numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SettingsStyles>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "style", "display: flex; flex-direction: column; flex: 1;");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "settings-card");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "settings-card-body");

        // Operator control
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "settings-section");
        AddLabel(builder, 12, T("RC_Operator"), T("RC_OperatorDesc"));
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "settings-cards");
        AddSwitch(builder, 15, "RemoteOperatorControlEnabled");
        builder.CloseElement();
        builder.CloseElement();

        // The operator link section appears only while operator control is enabled in the service.
        if (Remote.IsOperatorControlEnabled)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "settings-section");
            AddLabel(builder, 22, T("RC_OperatorLink"), T("RC_OperatorLinkDesc"));
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "settings-cards");
            if (_operatorQr != null)
            {
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "style", "display:flex; align-items:center; gap:16px; flex-wrap:wrap;");
                builder.OpenElement(27, "img");
                builder.AddAttribute(28, "src", _operatorQr);
                builder.AddAttribute(29, "alt", "QR");
                builder.AddAttribute(30, "style", "width:180px; height:180px; background:#fff; border-radius:12px; padding:8px;");
                builder.CloseElement();
                AddButton(builder, 31, T("RC_OperatorNewLink"), RotateAsync);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "settings-label-desc");
                builder.AddContent(34, T("RC_OperatorLinkOff"));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // Guest control
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "settings-section");
        AddLabel(builder, 42, T("RC_Guest"), T("RC_GuestDesc"));
        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "settings-cards");
        AddSwitch(builder, 45, "RemoteGuestControlEnabled");
        builder.CloseElement();
        builder.CloseElement();

        // The shared upload section exists only when the client-side feature flag is on.
        if (Options.SharedUpload)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "settings-section");
            AddLabel(builder, 52, T("RC_SharedUpload"), T("RC_SharedUploadDesc"));
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "settings-cards");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "style", "display:flex; align-items:center; gap:16px; flex-wrap:wrap;");
            AddSwitch(builder, 57, "RemoteSharedUploadEnabled");
            // A new shared link can only be requested while the feature is enabled and the service
            // is connected.
            if (Remote.IsSharedUploadEnabled && Remote.IsConnected)
                AddButton(builder, 58, T("RC_SharedUploadNewLink"), RotateSharedAsync);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Status
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "settings-section");
        // StatusText is used as the description line under the status title.
        AddLabel(builder, 62, T("RC_Status"), StatusText);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private static void AddLabel(RenderTreeBuilder builder, int sequence, string title, string description)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-label");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "settings-label-title");
        builder.AddContent(4, title);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "settings-label-desc");
        builder.AddContent(7, description);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Each switch defaults to off when its setting key has no stored value.
    /// </summary>
    private static void AddSwitch(RenderTreeBuilder builder, int sequence, string key)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SwitchSettingComponent>(0);
        builder.AddComponentParameter(1, "Key", key);
        builder.AddComponentParameter(2, "DefaultValue", false);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Not static, because the EventCallback needs this as receiver so the page re-renders after
    /// the click.
    /// </summary>
    private void AddButton(RenderTreeBuilder builder, int sequence, string text, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "btn btn-secondary");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(3, "disabled", _busy);
        builder.AddContent(4, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override void OnInitialized()
    {
        // The title and subtitle are set here and again on culture change.
        Layout.PageTitle = T("RemoteControl");
        Layout.PageSubtitle = T("RemoteControlDescription");
        Layout.ActivePage = "remotecontrol";
        Remote.ConnectionChanged += OnConnectionChanged;
        L10n.CultureChanged += OnCultureChanged;
    }

    // Dil degisince sayfa basligi/aciklamasi yeniden hesaplanir — kokte kalirsa dil secimi goruntuyu guncellemezdi.
    private void OnCultureChanged() => InvokeAsync(() =>
    {
        Layout.PageTitle = T("RemoteControl");
        Layout.PageSubtitle = T("RemoteControlDescription");
        StateHasChanged();
    });

    protected override async Task OnInitializedAsync()
    {
        // Initial load reuses the current operator link instead of issuing a new one.
        await LoadOperatorLinkAsync(rotate: false);
    }

    // Baglanti degisince operator linki yeniden yuklenir — sayfa acikken link/durum guncel kalsin.
    private void OnConnectionChanged(object? sender, EventArgs e)
        => InvokeAsync(async () =>
        {
            await LoadOperatorLinkAsync(rotate: false);
            StateHasChanged();
        });

    /// <summary>
    /// Because the handler awaits, Blazor renders once with _busy true, so the buttons are disabled
    /// during the call, and then renders again when it finishes.
    /// </summary>
    private async Task RotateAsync()
    {
        _busy = true;
        await LoadOperatorLinkAsync(rotate: true);
        _busy = false;
    }

    private async Task RotateSharedAsync()
    {
        _busy = true;
        // Passing true asks for a new shared link. The response is not used on this page.
        try { await Remote.GetSharedUploadLinkAsync(true, _cts.Token); }
        catch (OperationCanceledException) { }
        _busy = false;
    }

    private async Task LoadOperatorLinkAsync(bool rotate)
    {
        // With operator control off or no connection, no request is made and the QR is cleared.
        if (!Remote.IsOperatorControlEnabled || !Remote.IsConnected)
        {
            _operatorQr = null;
            return;
        }

        try
        {
            // Passing true replaces the current operator link; false fetches the existing one.
            var response = await Remote.GetOperatorLinkAsync(rotate, _cts.Token);
            // A missing response or URL clears the QR. The code is always drawn black on white,
            // independent of the page theme.
            _operatorQr = response?.OperatorUrl is { } url
                ? "data:image/png;base64," + ToBase64String(BarcodeGenerator.GenerateQrPng(url, Color.Black, Color.White))
                : null;
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Reports "off" when no feature is enabled, and shared upload counts only while its flag is
    /// on. Otherwise it reports connected or offline from the service.
    /// </summary>
    private string StatusText =>
        (Remote.IsOperatorControlEnabled || Remote.IsGuestControlEnabled || (Options.SharedUpload && Remote.IsSharedUploadEnabled))
            ? (Remote.IsConnected ? T("RC_StatusConnected") : T("RC_StatusOffline"))
            : T("RC_StatusOff");

    /// <summary>
    /// Every text on this page comes from the "RemoteControl" resource group.
    /// </summary>
    private string T(string key) => L10n.Text(key, "RemoteControl");

    public void Dispose()
    {
        // Cancelling first ends any link request that is still running before the event handlers
        // are removed.
        _cts.Cancel();
        Remote.ConnectionChanged -= OnConnectionChanged;
        L10n.CultureChanged -= OnCultureChanged;
    }
}
