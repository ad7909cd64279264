using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.EventManagement;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Tests.Events;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class EventsTests
{
    [Fact]
    public async Task An_event_created_in_the_wizard_is_the_current_one_also_after_a_restart()
    {
        var (folder, user) = (ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var sp = ProgramServices.Build(folder, user);
        var page = sp.GetRequiredService<EventsViewModel>();
        await page.InitializeAsync();
        page.OpenCreateModal(source: "button");
        page.NewEventName = " Summer party ";
        // As the booth-modes step ticks a mode.
        page.EventTypeSelection.ClassicPhoto = true;
        page.NotifyEventTypeSelectionChanged();
        for (var steps = 0; !await page.WizardNext(); steps++) Assert.True(steps < 10, "wizard stuck at step " + page.WizardStep);

        foreach (var services in new[] { sp, ProgramServices.Build(folder, user) })
        {
            await services.GetRequiredService<EventsViewModel>().InitializeAsync();
            Assert.True(services.GetRequiredService<ISettingsService>().IsEventSelected());
            Assert.Equal("Summer party", services.GetRequiredService<EventManagementService>().CurrentEvent?.EventName);
        }
    }
}
