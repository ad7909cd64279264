/*
 * Renders the dialog that BlazorUserDialogService holds as Active and re-renders whenever that
 * service reports a property change. OnInitialized subscribes and Dispose unsubscribes, so the
 * handler lives exactly as long as the component. Each render reads Active afresh. A null value
 * renders nothing at all, not even the style block, so the host takes no space while no dialog is
 * open. The buttons hand their clicks straight to the service's confirm methods, and the host
 * keeps no state of its own.
 */
using System.ComponentModel;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// Shows the dialog that <see cref="BlazorUserDialogService"/> holds as Active (title, message and
/// its buttons) and answers it through the service's confirm methods. Each web view's layout holds
/// one; it renders nothing while no dialog is open.
/// </summary>
public class UserDialogHost : ComponentBase, IDisposable
{
    [Inject] private BlazorUserDialogService Dialogs { get; set; } = default!;

    /// <summary>
    /// Any property change on the service triggers a re-render, not only a change of Active; the
    /// render then reads whatever Active holds at that moment.
    /// </summary>
    protected override void OnInitialized() => Dialogs.PropertyChanged += OnDialogChanged;

    /// <summary>
    /// Active changes on the thread of whoever shows or answers the dialog, so InvokeAsync marshals
    /// StateHasChanged.
    /// </summary>
    private async void OnDialogChanged(object? sender, PropertyChangedEventArgs e) => await InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Active is read once, so the whole render draws one dialog even if the service changes it
        // meanwhile; the next notification redraws.
        var dialog = Dialogs.Active;
        if (dialog is null)
            return;

        // The style block is emitted only together with the dialog, so the rules exist only while
        // a dialog shows.
        builder.AddMarkupContent(0, StyleMarkup);
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "user-dialog-overlay");
        builder.OpenElement(3, "div");
        // TypeCss is appended after a space. For example, "error" gives "user-dialog error", and
        // the stylesheet below then colours the title red. A value with no matching rule keeps the
        // default colours.
        builder.AddAttribute(4, "class", "user-dialog " + dialog.TypeCss);
        builder.AddAttribute(5, "role", "dialog");
        builder.OpenElement(6, "h3");
        builder.AddContent(7, dialog.Title);
        builder.CloseElement();
        builder.OpenElement(8, "p");
        builder.AddContent(9, dialog.Message);
        builder.CloseElement();
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "user-dialog-actions");
        // With ShowSecondary false only the primary button is drawn; when it is true, the
        // secondary button comes first in the row.
        if (dialog.ShowSecondary)
        {
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "type", "button");
            builder.AddAttribute(14, "class", "user-dialog-secondary");
            // Clicks go straight to the service's confirm method; this component changes no state
            // itself.
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Dialogs.ConfirmSecondaryAsync));
            builder.AddContent(16, dialog.SecondaryText);
            builder.CloseElement();
        }
        builder.OpenElement(17, "button");
        builder.AddAttribute(18, "type", "button");
        builder.AddAttribute(19, "class", "user-dialog-primary");
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Dialogs.ConfirmPrimaryAsync));
        builder.AddContent(21, dialog.PrimaryText);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The overlay's z-index 10001 places the dialog above other page layers. pre-line keeps line
    /// breaks in the message, and overflow-wrap anywhere breaks long unbroken words so they stay
    /// inside the 420px box.
    /// </summary>
    private const string StyleMarkup = @"<style>
.user-dialog-overlay { position: fixed; inset: 0; z-index: 10001; display: flex; align-items: center; justify-content: center; background: rgba(0,0,0,0.45); backdrop-filter: blur(4px); }
.user-dialog { background: #fff; color: #101828; border-radius: 16px; padding: 28px; max-width: 420px; width: 90%; text-align: center; box-shadow: 0 20px 24px -4px rgba(16,24,40,0.18); font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, sans-serif; }
.user-dialog h3 { font-size: 18px; font-weight: 600; margin: 0 0 8px; }
.user-dialog p { font-size: 14px; color: #475467; margin: 0 0 24px; line-height: 1.5; white-space: pre-line; overflow-wrap: anywhere; }
.user-dialog.error h3 { color: #B42318; }
.user-dialog.warning h3 { color: #B45309; }
.user-dialog-actions { display: flex; gap: 12px; justify-content: center; }
.user-dialog-actions button { padding: 10px 24px; border-radius: 10px; font-size: 14px; font-weight: 600; cursor: pointer; touch-action: manipulation; }
.user-dialog-primary { border: 0; background: var(--brand-primary-500, #6E5BFF); color: #fff; }
.user-dialog-secondary { border: 1px solid #D0D5DD; background: #fff; color: #344054; }
</style>";

    /// <summary>
    /// Unsubscribing stops the service from re-rendering a disposed component.
    /// </summary>
    public void Dispose() => Dialogs.PropertyChanged -= OnDialogChanged;
}
