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
        foreach (var (mode, label) in BoothModeCatalog.All)
        {
            var on = BoothModeCatalog.IsSelected(selection, mode);
            var disabled = !on && BoothModeCatalog.IsDisabled(selection, mode);
            builder.OpenElement(2, "button");
            builder.SetKey(mode);
            builder.AddAttribute(3, "class", "settings-card" + (on ? " selected" : "") + (IsLocked(mode) ? " locked" : ""));
            builder.AddAttribute(4, "data-mode", mode);
            builder.AddAttribute(5, "disabled", disabled);
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(mode)));
            builder.AddContent(7, label);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private async void OnViewModelChanged(object? sender, PropertyChangedEventArgs e) =>
        await InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        if (_subscribed != null) _subscribed.PropertyChanged -= OnViewModelChanged;
    }
}
