using System.ComponentModel;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.EventManagement;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.EventWizard;

/// <summary>
/// Event-wizard step choosing the new event's booth modes (several at once) on the wizard's event
/// type selection. <see cref="BoothModeCatalog.IsDisabled"/> keeps 360 Video and Glambot apart from
/// the rest, and Glambot needs the Glambot plan feature.
/// </summary>
public class EventWizardBoothModesStep : ComponentBase, IDisposable
{
    [Inject] private GlambotPlanGate GlambotGate { get; set; } = null!;

    /// <summary>The wizard's view model, handed in by the page hosting the step.</summary>
    [Parameter, EditorRequired] public EventsViewModel ViewModel { get; set; } = null!;

    private EventsViewModel? _subscribed;

    protected override void OnParametersSet()
    {
        if (_subscribed == ViewModel) return;
        if (_subscribed != null) _subscribed.PropertyChanged -= OnViewModelChanged;
        _subscribed = ViewModel;
        _subscribed.PropertyChanged += OnViewModelChanged;
    }

    private bool IsLocked(string mode) => mode == "glambot" && !GlambotGate.IsAllowed;

    private void Toggle(string mode)
    {
        if (IsLocked(mode))
        {
            GlambotGate.ShowUpgradeDialog("event_wizard");
            return;
        }
        var selection = ViewModel.EventTypeSelection;
        var on = BoothModeCatalog.IsSelected(selection, mode);
        // A mode already on can always be turned off; a disabled one cannot be turned on.
        if (!on && BoothModeCatalog.IsDisabled(selection, mode)) return;
        BoothModeCatalog.SetSelected(selection, mode, !on);
        ViewModel.NotifyEventTypeSelectionChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var selection = ViewModel.EventTypeSelection;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-cards");
        // The option picker's rows (070 ControlStyles), one switch each, as several modes can be on.
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pos-options");
        foreach (var (mode, label) in BoothModeCatalog.All)
        {
            var on = BoothModeCatalog.IsSelected(selection, mode);
            var disabled = !on && BoothModeCatalog.IsDisabled(selection, mode);
            builder.OpenElement(4, "div");
            builder.SetKey(mode);
            builder.AddAttribute(5, "class", "pos-opt-item");
            builder.AddAttribute(6, "data-mode", mode);
            // A mode that cannot be turned on is dimmed as the option picker dims itself.
            builder.AddAttribute(7, "style", disabled ? "opacity: 0.4; pointer-events: none;" : null);
            builder.OpenElement(8, "label");
            builder.AddAttribute(9, "class", "toggle-switch");
            builder.OpenElement(10, "input");
            builder.AddAttribute(11, "type", "checkbox");
            builder.AddAttribute(12, "checked", on);
            builder.AddAttribute(13, "disabled", disabled);
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(mode)));
            builder.AddEventPreventDefaultAttribute(15, "onclick", true);
            builder.CloseElement();
            builder.AddMarkupContent(16, "<span class=\"toggle-slider\"></span>");
            builder.CloseElement();
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "pos-opt-label");
            builder.AddContent(19, label);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        if (_subscribed != null) _subscribed.PropertyChanged -= OnViewModelChanged;
    }
}
