/*
 * Renders a modal recovery dialog purely from the state of an injected dialog service: whether it
 * is active, its status text, the context's reason, the recent attempts and the success flag. The
 * component subscribes to the service's PropertyChanged on initialization and re-renders on every
 * change. The buttons call the service's trigger methods directly, so the operator's answer
 * travels through the service, not through this component. Dispose removes the subscription.
 */
using System.ComponentModel;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// The GoPro download recovery dialog that <see cref="GoProDiagnosticDialogService"/> holds while a
/// shot's photo cannot be downloaded: what failed, the current status and the latest attempts, and
/// the operator's answers (retry, reconnect the camera, skip the shot). It renders nothing while no
/// recovery is active.
/// </summary>
public class GoProDiagnosticDialog : ComponentBase, IDisposable
{
    [Inject] private GoProDiagnosticDialogService Dialog { get; set; } = default!;
    [Inject] private SettingsL10n L10n { get; set; } = default!;

    /// <summary>
    /// No state is loaded here; the first render shows whatever the service already holds.
    /// </summary>
    protected override void OnInitialized() => Dialog.PropertyChanged += OnDialogChanged;

    /// <summary>The capture's download loop reports from its own thread, so InvokeAsync marshals the render.</summary>
    private async void OnDialogChanged(object? sender, PropertyChangedEventArgs e) => await InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An inactive dialog renders an empty tree. That also removes the style block, so the
        // gopro-dialog rules exist in the document only while the dialog is shown.
        if (!Dialog.IsActive)
            return;

        builder.AddMarkupContent(0, StyleMarkup);
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "gopro-dialog-overlay");
        builder.OpenElement(3, "div");
        // With ShowSuccessOverlay set, the class becomes "gopro-dialog success", which switches
        // the heading colour through the .gopro-dialog.success h3 rule.
        builder.AddAttribute(4, "class", "gopro-dialog" + (Dialog.ShowSuccessOverlay ? " success" : ""));
        builder.AddAttribute(5, "role", "dialog");
        builder.OpenElement(6, "h3");
        builder.AddContent(7, L10n["GoProRecoveryTitle"]);
        builder.CloseElement();
        builder.OpenElement(8, "p");
        builder.AddAttribute(9, "class", "gopro-dialog-status");
        builder.AddContent(10, Dialog.CurrentStatus);
        builder.CloseElement();
        builder.OpenElement(11, "p");
        builder.AddAttribute(12, "class", "gopro-dialog-reason");
        // Context may be null, in which case ?. yields null and the paragraph renders empty.
        builder.AddContent(13, Dialog.Context?.Reason);
        builder.CloseElement();
        builder.OpenElement(14, "ul");
        builder.AddAttribute(15, "class", "gopro-dialog-attempts");
        // Every entry the service returns is listed, in its order. For example, attempt 2 with
        // ElapsedMs 1500 renders as "#2 " followed by its Status and " (1500 ms)".
        foreach (var attempt in Dialog.RecentAttempts)
        {
            builder.OpenElement(16, "li");
            builder.AddAttribute(17, "class", attempt.Success ? "ok" : "failed");
            builder.AddContent(18, $"#{attempt.Number} {attempt.Status} ({attempt.ElapsedMs} ms)");
            builder.CloseElement();
        }
        builder.CloseElement();
        // Once the download succeeded the dialog only shows that, until the capture closes it.
        if (!Dialog.ShowSuccessOverlay)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "gopro-dialog-actions");
            // Buttons are added in this order, so they appear as skip, reconnect, retry in the
            // wrapping flex row. Each button passes a service method as its click action.
            AddButton(builder, 21, "gopro-dialog-secondary gopro-skip", L10n["GoProSkipShot"], Dialog.TriggerSkip);
            AddButton(builder, 22, "gopro-dialog-secondary gopro-reconnect", L10n["GoProForceReconnect"], Dialog.TriggerForceReconnect);
            AddButton(builder, 23, "gopro-dialog-primary gopro-retry", L10n["Retry"], Dialog.TriggerRetry);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private void AddButton(RenderTreeBuilder builder, int sequence, string cls, string text, Action onClick)
    {
        // OpenRegion gives each call its own sequence-number space, so the inner numbers 0-4 can
        // repeat across the three buttons. The caller's sequence (21, 22, 23) tells the regions
        // apart.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", cls);
        // Wrapping the Action in an EventCallback with this as receiver makes Blazor re-render
        // this component after the handler runs.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(4, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// This is a verbatim string, where a double quote would have to be doubled; the sheet uses
    /// only single quotes. The fixed full-viewport overlay at z-index 10000 with a blurred backdrop
    /// covers the page while the dialog is active.
    /// </summary>
    private const string StyleMarkup = @"<style>
.gopro-dialog-overlay { position: fixed; inset: 0; z-index: 10000; display: flex; align-items: center; justify-content: center; background: rgba(0,0,0,0.45); backdrop-filter: blur(4px); }
.gopro-dialog { background: #fff; color: #101828; border-radius: 16px; padding: 28px; max-width: 460px; width: 90%; text-align: center; box-shadow: 0 20px 24px -4px rgba(16,24,40,0.18); font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, sans-serif; }
.gopro-dialog h3 { font-size: 18px; font-weight: 600; margin: 0 0 8px; color: #B45309; }
.gopro-dialog.success h3 { color: #067647; }
.gopro-dialog-status { font-size: 14px; color: #344054; margin: 0 0 6px; }
.gopro-dialog-reason { font-size: 12px; color: #667085; margin: 0 0 12px; }
.gopro-dialog-attempts { list-style: none; padding: 0; margin: 0 0 20px; font-size: 12px; color: #475467; text-align: left; }
.gopro-dialog-attempts li.failed { color: #B42318; }
.gopro-dialog-attempts li.ok { color: #067647; }
.gopro-dialog-actions { display: flex; gap: 12px; justify-content: center; flex-wrap: wrap; }
.gopro-dialog-actions button { padding: 10px 20px; border-radius: 10px; font-size: 14px; font-weight: 600; cursor: pointer; touch-action: manipulation; }
.gopro-dialog-primary { border: 0; background: var(--brand-primary-500, #6E5BFF); color: #fff; }
.gopro-dialog-secondary { border: 1px solid #D0D5DD; background: #fff; color: #344054; }
</style>";

    /// <summary>
    /// Removing the handler stops a later notification from the download loop from calling
    /// InvokeAsync on a disposed component.
    /// </summary>
    public void Dispose() => Dialog.PropertyChanged -= OnDialogChanged;
}
