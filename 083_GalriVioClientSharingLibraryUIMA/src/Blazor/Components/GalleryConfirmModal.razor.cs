/*
 * Blazor confirmation dialog whose visibility the parent controls. Confirming or cancelling first
 * reports the dialog closed through IsOpenChanged, then invokes the matching OnConfirm or OnCancel
 * callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

namespace GalriVio.Client.SharingLibrary.UI.MAUI.Blazor.Components;

public partial class GalleryConfirmModal : ComponentBase
{
    [Inject] private SettingsL10n L10n { get; set; } = null!;
    [Parameter] public bool IsOpen { get; set; }

    [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }

    [Parameter] public string Title { get; set; } = "";

    [Parameter] public string Message { get; set; } = "";

    [Parameter] public string ConfirmText { get; set; } = "";

    [Parameter] public string CancelText { get; set; } = "";

    [Parameter] public EventCallback OnConfirm { get; set; }

    [Parameter] public EventCallback OnCancel { get; set; }

    private async Task OnConfirmAsync()
    {
        // Runs before OnConfirm, so the parent's bound state is already false when its confirm
        // handler runs.
        await IsOpenChanged.InvokeAsync(false);
        await OnConfirm.InvokeAsync();
    }

    private async Task OnCancelAsync()
    {
        await IsOpenChanged.InvokeAsync(false);
        await OnCancel.InvokeAsync();
    }
}
