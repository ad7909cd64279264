using Bunit;
using GalriVio.AiPhotoBoothProClassLibrary.Settings;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Layout;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using Microsoft.AspNetCore.Components;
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

    /// <summary>The white-labelling page needs its plan feature, which the operator's plan lacks: the layout draws
    /// no page at its address, while a page that needs no feature is drawn.</summary>
    [Fact]
    public async Task A_page_whose_plan_feature_the_licence_lacks_is_not_drawn_in_the_settings_layout()
    {
        var sp = await Operator.Offline().StartAsync(ProgramServices.NewFolder());
        using var web = ProgramServices.Web(sp);
        var nav = web.Services.GetRequiredService<NavigationManager>();
        var body = (RenderFragment)(b => b.AddMarkupContent(0, "<p class=\"the-page\">page</p>"));

        nav.NavigateTo("/whitelabeling");
        Assert.Empty(web.Render<SettingsLayout>(p => p.Add(l => l.Body, body)).FindAll("main .the-page"));
        nav.NavigateTo("/devicesettings");
        Assert.Single(web.Render<SettingsLayout>(p => p.Add(l => l.Body, body)).FindAll("main .the-page"));
    }
}
