/*
 * Shows the template editor canvas while the injected view model is in editor mode, and otherwise
 * a placeholder with a button to /templates. Initialization sets the shared layout's page title,
 * subtitle and active page. It also subscribes to view model and culture changes, each of which
 * re-renders the page, and redirects to /templates when editor mode is off. Dispose removes both
 * subscriptions and switches editor mode off.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Styles;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components;

[Route("/templateeditor")]
public class TemplateEditor : ComponentBase, IDisposable
{
    [Inject] private SettingsL10n L10n { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private TemplateEditorViewModel ViewModel { get; set; } = null!;
    [Inject] private SettingsLayoutViewModel Layout { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The style components come before the mode check, so they render in both branches.
        builder.OpenComponent<TemplateEditorStyles>(0);
        builder.CloseComponent();
        builder.AddMarkupContent(1, "\r\n");
        builder.OpenComponent<TemplateEditorAspectLockStyles>(2);
        builder.CloseComponent();

        // Returning here skips the placeholder elements, so editor mode renders only the styles
        // and the canvas.
        if (ViewModel.IsEditorMode)
        {
            builder.OpenComponent<TemplateEditorCanvas>(3);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "style", "display: flex; flex-direction: column; flex: 1; align-items: center; justify-content: center; gap: 16px; padding: 64px 24px; text-align: center;");
        builder.AddMarkupContent(6, "<svg width=\"48\" height=\"48\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\" style=\"color: var(--neutral-300);\"><rect x=\"3\" y=\"3\" width=\"18\" height=\"18\" rx=\"2\"></rect>\r\n            <path d=\"M3 9h18\"></path><path d=\"M9 21V9\"></path></svg>\r\n        ");
        builder.AddMarkupContent(7, "<p style=\"font-size: 14px; color: var(--neutral-500);\">No template loaded. Create a new template from the Templates page.</p>\r\n        ");
        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "class", "btn btn-purple btn-md");
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/templates")));
        builder.AddContent(11, "Go to Templates");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// If editor mode is off on arrival, the page redirects at once. The placeholder still covers
    /// editor mode being turned off later, since a view model change re-renders the page.
    /// </summary>
    protected override void OnInitialized()
    {
        Layout.PageTitle = "Templates";
        Layout.PageSubtitle = "TemplatesDescription";
        Layout.ActivePage = "templates";

        ViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;

        if (!ViewModel.IsEditorMode)
        {
            Nav.NavigateTo("/templates");
        }
    }

    private async void OnViewModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // InvokeAsync moves StateHasChanged onto the component's dispatcher, so a PropertyChanged
        // raised from another thread can still re-render the page.
        await InvokeAsync(StateHasChanged);
    }

    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // Removing both handlers stops the view model and L10n from calling back into this
        // component after disposal.
        ViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
        // If the editor is showing when the page is left, close the editor
        if (ViewModel.IsEditorMode)
        {
            // With the flag cleared, a later visit to /templateeditor redirects to /templates
            // until editor mode is set again.
            ViewModel.IsEditorMode = false;
        }
    }
}
