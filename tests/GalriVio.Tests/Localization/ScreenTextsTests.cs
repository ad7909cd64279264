using Bunit;
using GalriVio.Client.SessionManagementLibrary.UI.MAUI.Models;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Layout;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Pages.Main;
using GalriVio.LicensingLibrary.Core;
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.Controls;

namespace GalriVio.Tests.Localization;

/// <summary>The texts the screens show come from the resources: the operator's dashboard (the Settings set) and the
/// guest's welcome screen (the guest screens' ContentResource), not the keys they look up.</summary>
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
}
