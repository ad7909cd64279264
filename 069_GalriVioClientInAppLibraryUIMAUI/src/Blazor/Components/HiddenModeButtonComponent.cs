/*
 * Shows a trash button, or a close button while IsActive is true, and reports hidden-mode
 * activation and deactivation to its parent only through callbacks. It never changes IsActive
 * itself, so the parent has to flip it. Deactivation is immediate. Activation first asks for the
 * stored PIN when one exists: a click opens the PinCodeModal, and OnPinValidated raises
 * OnHiddenModeActivated after a correct entry. The inline style block places the anchor, and the
 * InlineLayout modifier class overrides the fixed placement.
 */
using System.Threading.Tasks;
using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;

public class HiddenModeButtonComponent : ComponentBase
{
    [Parameter] public bool IsActive { get; set; }
    [Parameter] public double Opacity { get; set; } = 1.0;
    [Parameter] public EventCallback OnHiddenModeActivated { get; set; }
    [Parameter] public EventCallback OnHiddenModeDeactivated { get; set; }

    /// <summary>
    /// Host-dependent positioning. When false the trigger is pinned to the
    /// bottom-right of the viewport; when true it sits inline in the host's
    /// layout.
    /// </summary>
    [Parameter] public bool InlineLayout { get; set; }

    [Inject] private IAppTelemetry Telemetry { get; set; } = null!;
    [Inject] private SettingsL10n L10n { get; set; } = null!;
    [Inject] private ISettingsService SettingsService { get; set; } = null!;

    private bool _showPinModal;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // With InlineLayout false the null adds nothing, leaving "hidden-mode-anchor " with a
        // trailing space that the browser ignores.
        __builder.AddAttribute(1, "class", "hidden-mode-anchor " + (InlineLayout ? "hidden-mode-anchor--inline" : null));
        // Invariant "F2" keeps a dot decimal, e.g. 0.5 becomes "0.50", so the CSS stays valid
        // under any device culture.
        __builder.AddAttribute(2, "style", $"opacity: {Opacity.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)}");

        // Trigger reuses the booth-lock square styling.
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", $"booth-lock hidden-mode-trigger {(IsActive ? "hidden-mode-trigger--active" : null)}");
        __builder.AddAttribute(5, "role", "button");
        // Title and aria-label follow the icon: "Done" for the close glyph while active, "Delete"
        // for the trash glyph otherwise.
        __builder.AddAttribute(6, "title", this.IsActive ? this.L10n["Done"] : this.L10n["Delete"]);
        __builder.AddAttribute(7, "aria-label", this.IsActive ? this.L10n["Done"] : this.L10n["Delete"]);
        // Positioned relative to the anchor, which handles the placement.
        // touch-action: manipulation limits touch gestures to panning and zooming.
        __builder.AddAttribute(8, "style", "position: relative; backdrop-filter: none; touch-action: manipulation;");
        __builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnTriggerClickedAsync));
        // Suppresses the browser's context menu when a right click or long press raises
        // contextmenu on the trigger.
        Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventPreventDefaultAttribute(__builder, 10, "oncontextmenu", true);

        if (this.IsActive)
        {
            // Done = X
            __builder.AddMarkupContent(11, @"<svg viewBox=""0 0 24 24"" fill=""none"" stroke=""currentColor"" stroke-width=""2"" stroke-linecap=""round"" stroke-linejoin=""round"" aria-hidden=""true""><line x1=""18"" y1=""6"" x2=""6"" y2=""18""></line>
                <line x1=""6"" y1=""6"" x2=""18"" y2=""18""></line></svg>");
        }
        else
        {
            // Trash
            __builder.AddMarkupContent(12, @"<svg viewBox=""0 0 24 24"" fill=""none"" stroke=""currentColor"" stroke-width=""2"" stroke-linecap=""round"" stroke-linejoin=""round"" aria-hidden=""true""><path d=""M3 6h18""></path>
                <path d=""M19 6v14c0 1-1 2-2 2H7c-1 0-2-1-2-2V6""></path>
                <path d=""M8 6V4c0-1 1-2 2-2h4c1 0 2 1 2 2v2""></path>
                <line x1=""10"" x2=""10"" y1=""11"" y2=""17""></line>
                <line x1=""14"" x2=""14"" y1=""11"" y2=""17""></line></svg>");
        }

        __builder.CloseElement(); // trigger
        __builder.CloseElement(); // anchor
        __builder.AddMarkupContent(13, @"

");

        // The modal stays in the tree at all times; only IsOpen decides whether it shows.
        __builder.OpenComponent<PinCodeModal>(14);
        __builder.AddComponentParameter(15, "Title", this.L10n["OperatorAccess"]);
        __builder.AddComponentParameter(16, "Description", this.L10n["EnterPinToEnableGalleryHide"]);
        __builder.AddComponentParameter(17, "OnSuccess", EventCallback.Factory.Create(this, this.OnPinValidated));
        __builder.AddComponentParameter(18, "IsOpen", this._showPinModal);
        // Keeps _showPinModal in step when the modal closes itself, so a later render does not
        // pass IsOpen true again.
        __builder.AddComponentParameter(19, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, __value => _showPinModal = __value));
        __builder.CloseComponent();

        __builder.AddMarkupContent(20, @"


");

        // The fixed 72px anchor has pointer-events none so its box does not swallow taps around
        // the button, and the trigger turns them back on. The inline variant drops to a 52px
        // relative box, and below 768px the fixed anchor moves to a 16px inset.
        __builder.AddMarkupContent(21, @"<style>
    .hidden-mode-anchor {
        position: fixed;
        z-index: 10000;
        bottom: 32px;
        right: 40px;
        display: flex;
        align-items: center;
        justify-content: center;
        width: 72px;
        height: 72px;
        pointer-events: none;
    }
    .hidden-mode-anchor .hidden-mode-trigger {
        pointer-events: auto;
    }
    .hidden-mode-trigger.hidden-mode-trigger--active {
        background: rgba(192, 57, 43, 0.9);
        border-color: rgba(192, 57, 43, 0.9);
    }
    .hidden-mode-trigger.hidden-mode-trigger--active:hover {
        background: rgba(209, 68, 54, 0.95);
    }
    .hidden-mode-trigger.hidden-mode-trigger--active svg {
        color: #fff;
    }
    .hidden-mode-anchor.hidden-mode-anchor--inline {
        position: relative;
        inset: auto;
        z-index: 2;
        width: 52px;
        height: 52px;
        flex-shrink: 0;
    }
    @media (max-width: 768px) {
        .hidden-mode-anchor:not(.hidden-mode-anchor--inline) { bottom: 16px; right: 16px; }
    }
</style>");
    }

    private async Task OnTriggerClickedAsync()
    {
        if (this.IsActive)
        {
            // Leaving hidden mode never asks for the PIN.
            await this.OnHiddenModeDeactivated.InvokeAsync();
            return;
        }

        string pinCode = SettingsService.GetValue<string>("PinCode") ?? "";

        // A missing PIN is coalesced to "", so missing and empty both activate without a prompt.
        if (string.IsNullOrEmpty(pinCode))
        {
            await this.OnHiddenModeActivated.InvokeAsync();
            return;
        }

        // Setting the flag inside this click handler is enough, since Blazor re-renders after the
        // event callback completes.
        Telemetry.Log("kiosk_pin_prompt_opened", ("source", "hidden_mode"));
        this._showPinModal = true;
    }

    private async Task OnPinValidated()
    {
        await this.OnHiddenModeActivated.InvokeAsync();
    }
}
