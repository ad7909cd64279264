using Bunit;
using GalriVio.Client.SessionManagementLibrary.UI.MAUI.Models;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.EventManagement;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Layout;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Main;
using GalriVio.LicensingLibrary.Core;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using SkiaSharp;

namespace GalriVio.Tests.Localization;

/// <summary>The texts the screens show come from the resources: the operator's dashboard (the Settings set) and the
/// guest's welcome screen (the guest screens' ContentResource), the guided setup and the camera page, not the keys they look up.</summary>
[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class ScreenTextsTests
{
    [Fact]
    public async Task The_dashboard_and_the_welcome_screen_show_their_texts_not_their_keys()
    {
        var sp = await Operator.Offline().StartBoothAsync(LicenseFeatureKeys.Webcam);
        using var web = ProgramServices.Web(sp);

        // The settings open on the dashboard, in the settings' layout (its title and subtitle are the page's keys).
        var dashboard = web.Render<SettingsLayout>(p => p.Add(l => l.Body, (RenderFragment)(b => { b.OpenComponent<Dashboard>(0); b.CloseComponent(); })));
        dashboard.WaitForAssertion(() => Assert.Contains("Your booth at a glance: subscription, credits and events.", dashboard.Markup));
        Assert.Contains("Create Event", dashboard.Markup);
        Assert.DoesNotContain("DashboardDescription", dashboard.Markup);
        Assert.DoesNotContain(">CreateEvent<", dashboard.Markup);

        // The booth runs: the guest's welcome screen.
        await Operator.StartRunModeAsync(sp, "RunAsPhotoBooth");
        var welcome = web.Render<WelcomeScreen>();
        welcome.WaitForAssertion(() => Assert.Contains("Touch to start", welcome.Markup));
        Assert.DoesNotContain("[TouchToStart]", welcome.Markup);
        Assert.DoesNotContain("[Photo]", welcome.Markup);
        // The booth's PIN panel (the booth's own set, "App").
        Assert.Equal("Login to Dashboard", ((OverlayState)Application.Current!.Resources["OverlayState"]).PinPanelTitle);
    }

    [Fact]
    public async Task The_guided_setup_and_the_dslrs_advanced_settings_show_their_texts_not_their_keys()
    {
        var webcam = Environment.GetEnvironmentVariable("STUB_WEBCAM_FOLDER");
        Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", null);
        Environment.SetEnvironmentVariable("STUB_DSLR_FOLDER", ProgramServices.PictureFolder(SKColors.Crimson));
        try
        {
            var booth = Operator.Offline();
            var sp = await booth.StartAsync(ProgramServices.NewFolder());
            await booth.NewEventAsync(sp, "Portraits");
            using var web = ProgramServices.Web(sp);
            // The page's steps are the program's event settings tabs (a list, which bUnit's own container would answer empty).
            web.Services.AddSingleton(sp.GetServices<EventSettingsTabInfo>());
            web.Services.AddSingleton(sp.GetServices<EventSetupSummaryRowInfo>());
            web.Services.AddSingleton(sp.GetServices<EventSetupCustomizeChipInfo>());
            var guided = web.Render<EventSetupGuided>();

            // Step 1 is the camera page: the DSLR chosen, its advanced settings are named by their texts.
            guided.WaitForElement("[data-tour=camera-select]", TimeSpan.FromSeconds(20));
            await guided.InvokeAsync(() => guided.Find("[data-tour=camera-select]").Click());
            guided.WaitForAssertion(() => Assert.StartsWith("Picture folder DSLR", guided.Find(".add-printer-modal .printer-modal-item .printer-modal-name").TextContent), TimeSpan.FromSeconds(20));
            await guided.InvokeAsync(() => guided.Find(".add-printer-modal .printer-modal-item").Click());
            string[] names = { "Shooting Mode", "ISO", "Shutter Speed", "Aperture", "White Balance", "Exposure Compensation", "Focus Mode", "Image Quality", "Metering Mode" };
            guided.WaitForAssertion(() => Assert.Equal(names, guided.FindAll(".dslr-setting-row .form-label").Select(l => l.TextContent.Trim())), TimeSpan.FromSeconds(20));

            // Step 2 starts the booth.
            await guided.InvokeAsync(() => guided.Find(".guided-footer .btn-purple-solid").Click());
            guided.WaitForAssertion(() => Assert.Equal("Ready to Go", guided.Find(".guided-step-title").TextContent));
            Assert.Equal("Check your event and start the booth.", guided.Find(".guided-step-desc").TextContent);
        }
        finally
        {
            Environment.SetEnvironmentVariable("STUB_DSLR_FOLDER", null);
            Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", webcam);
        }
    }
}
