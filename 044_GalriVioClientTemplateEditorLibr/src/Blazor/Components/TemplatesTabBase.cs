/*
 * Renders the current event's templates of one kind as rows of action buttons, with the
 * kind-specific data supplied by a subclass through four abstract members. On initialization it
 * subscribes to the kind's view model and to culture changes, then asks the subclass to load. Each
 * render reads Items afresh. Clicks go to the subclass's duplicate, to the shared page view
 * model's dialogs, or to the editor view model followed by navigation. Dispose detaches exactly
 * the two handlers added in OnInitialized.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.TemplateManagementLibrary.Models.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Blazor.Components;

/// <summary>
/// One tab of the templates page: the current event's templates of one kind, each with edit,
/// duplicate, remove-from-event and delete. The two removals open the page's confirm dialogs
/// through TemplatesViewModel; edit loads the template into the editor and opens it.
/// </summary>
public abstract class TemplatesTabBase : ComponentBase, IDisposable
{
    [Inject] protected SettingsL10n L10n { get; set; } = null!;
    [Inject] protected NavigationManager Nav { get; set; } = null!;
    [Inject] protected TemplatesViewModel Page { get; set; } = null!;
    [Inject] protected TemplateEditorViewModel Editor { get; set; } = null!;

    /// <summary>The kind's own view model, watched for list changes.</summary>
    protected abstract INotifyPropertyChanged TabViewModel { get; }
    protected abstract ObservableCollection<TemplateCurrentEventViewModel> Items { get; }
    protected abstract void LoadTemplates();
    protected abstract Task DuplicateAsync(TemplateCurrentEventViewModel template);

    protected override void OnInitialized()
    {
        TabViewModel.PropertyChanged += OnViewModelChanged;
        L10n.CultureChanged += OnCultureChanged;
        // Loading runs after both subscriptions, so a PropertyChanged raised by the load already
        // reaches OnViewModelChanged.
        LoadTemplates();
    }

    /// <summary>
    /// The event handler signature returns void, hence async void. InvokeAsync runs StateHasChanged
    /// on the component's dispatcher even when the view model raises the event from another thread.
    /// </summary>
    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

    private void Edit(TemplateCurrentEventViewModel template)
    {
        // Requires template.Template to be set, because the ! dereference throws otherwise. The
        // editor is loaded by LocalId before navigating, so the editor page opens with that
        // template already loaded.
        Editor.LoadTemplateForEditing(template.Template!.LocalId);
        Nav.NavigateTo("/templateeditor");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An empty list renders only the placeholder and returns. Sequence numbers 0-2 belong to
        // this branch and 3-27 to the list, so every static position keeps its own number for the
        // diff.
        if (Items.Count == 0)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tpl-empty");
            builder.AddContent(2, L10n["NoTemplatesYet"]);
            builder.CloseElement();
            return;
        }

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "tpl-list");
        // ToList snapshots the collection, so a change to the ObservableCollection during
        // rendering cannot break the enumeration.
        foreach (var template in Items.ToList())
        {
            var name = template.Template?.Name;
            builder.OpenElement(5, "div");
            // Keying each row by its view-model instance makes Blazor move existing row elements
            // when items are inserted or removed, instead of rebinding rows by position.
            builder.SetKey(template);
            builder.AddAttribute(6, "class", "tpl-row");
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "tpl-name");
            // Uses the template's own name when it is non-empty. A null or empty name falls back
            // to the row's Title.
            builder.AddContent(9, string.IsNullOrEmpty(name) ? template.Title : name);
            builder.CloseElement();
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tpl-actions");
            // Edit and Delete appear only for editable rows. Duplicate and Remove-from-event are
            // offered for every row.
            if (template.Editable)
            {
                builder.OpenElement(12, "button");
                builder.AddAttribute(13, "class", "btn btn-outline-sm");
                // foreach gives each iteration a fresh template variable, so every lambda acts on
                // its own row.
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Edit(template)));
                builder.AddContent(15, L10n["Edit"]);
                builder.CloseElement();
            }
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "class", "btn btn-outline-sm");
            // The EventCallback awaits the returned Task and re-renders this component once it
            // completes.
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DuplicateAsync(template)));
            builder.AddContent(19, L10n["Duplicate"]);
            builder.CloseElement();
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "class", "btn btn-outline-sm");
            // Both removals only ask the page view model to open its confirm dialog; this tab
            // removes nothing itself.
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Page.OpenDeleteFromEventModal(template)));
            builder.AddContent(23, L10n["RemovefromEvent"]);
            builder.CloseElement();
            if (template.Editable)
            {
                builder.OpenElement(24, "button");
                builder.AddAttribute(25, "class", "btn btn-coral-sm");
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Page.OpenDeleteModal(template)));
                builder.AddContent(27, L10n["Delete"]);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Only the event handlers are detached here. The injected view models are not disposed by this
    /// component.
    /// </summary>
    public void Dispose()
    {
        TabViewModel.PropertyChanged -= OnViewModelChanged;
        L10n.CultureChanged -= OnCultureChanged;
    }
}
