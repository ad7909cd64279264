using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Api;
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

    [Fact]
    public async Task A_changed_setting_reaches_the_stored_event_only_with_a_setting_saved_before_it()
    {
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var events = sp.GetRequiredService<EventManagementService>();
        events.SetCurrentEvent(events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Wedding" } }, "")!.LocalId);
        var settings = sp.GetRequiredService<ISettingsService>();
        await settings.SaveSettingAsync("AutoTrigger", false);
        await settings.ForceSaveAsync();

        // A new key, then a change, as the screen-design and session pages save them.
        await settings.SaveSettingAsync("ShowNoInternetBadge", false);
        await settings.SaveSettingAsync("AutoTrigger", true);

        // The stored event is what its sync sends: never the change without the key saved before it.
        var stored = events.CurrentEvent!.Settings;
        Assert.Equal(stored.Any(s => s.Key == "ShowNoInternetBadge"), stored.Single(s => s.Key == "AutoTrigger").Value == "true");
        await Operator.Until(() => events.CurrentEvent!.Settings.Any(s => s.Key == "ShowNoInternetBadge"));
        Assert.Equal("true", events.CurrentEvent!.Settings.Single(s => s.Key == "AutoTrigger").Value);
    }
}
