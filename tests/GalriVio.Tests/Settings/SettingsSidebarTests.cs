using GalriVio.AiPhotoBoothProClassLibrary.Settings;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Tests.Settings;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class SettingsSidebarTests
{
    [Fact]
    public async Task The_sidebar_lists_the_programs_pages_by_section_those_of_an_event_once_one_is_selected_and_glambot_in_its_booth_mode()
    {
        var op = Operator.Offline();
        var sp = await op.StartAsync(ProgramServices.NewFolder());
        var layout = sp.GetRequiredService<SettingsLayoutViewModel>();
        string[] Section(string label) => layout.GroupedNavItems.Where(s => s.Label == label).SelectMany(s => s.Items).Select(p => p.Id).ToArray();
        // As the settings layout builds it when drawn.
        layout.BuildGroupedNavItems();
        Assert.Contains("events", Section("Manage"));
        Assert.DoesNotContain("eventsettings", Section("Manage"));

        await op.NewEventAsync(sp, "Gala");

        Assert.Superset(new HashSet<string> { "events", "eventsettings" }, Section("Manage").ToHashSet());
        Assert.Superset(new HashSet<string> { "templates", "screenDesign", "aiassets" }, Section("Design").ToHashSet());
        Assert.Superset(new HashSet<string> { "session", "sharing", "printsettings", "badgescanning", "remotecontrol" }, Section("Run").ToHashSet());
        Assert.Contains("devicesettings", Section("System"));
        // The registrations are process-wide, so booths built earlier in this run keep their own entries: this
        // booth's glambot entry is the one that appears with its booth mode.
        var glambots = Section("").Count(id => id == "glambot");
        await sp.GetRequiredService<ISettingsService>().SaveSettingAsync("BoothMode", nameof(BoothMode.Glambot));
        layout.BuildGroupedNavItems();
        Assert.Equal(glambots + 1, Section("").Count(id => id == "glambot"));
    }
}
