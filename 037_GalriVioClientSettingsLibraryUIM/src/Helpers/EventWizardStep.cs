/*
 * Builds wizard step descriptors for an event flow, recording the step's Razor component type so
 * the wizard can render it later.
 */
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.EventManagement;
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Helpers;

public static class EventWizardStep
{
    public static EventWizardStepInfo Create<TComponent>(
        string id,
        string titleKey,
        int order,
        bool showInFirstEventFlow = false,
        Func<EventsViewModel, bool>? canGoNext = null)
        where TComponent : IComponent
    {
        // The stored CanGoNext casts its argument to EventsViewModel, so calling it with another
        // type throws InvalidCastException; a null canGoNext stays null.
        return new EventWizardStepInfo
        {
            Id = id,
            TitleKey = titleKey,
            Order = order,
            ComponentType = typeof(TComponent),
            ShowInFirstEventFlow = showInFirstEventFlow,
            CanGoNext = canGoNext == null ? null : vm => canGoNext((EventsViewModel)vm),
        };
    }
}
