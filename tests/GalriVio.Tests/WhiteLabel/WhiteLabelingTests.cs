/*
 * Checks that white-label branding set on one install reaches the ApiStandInServer and is read
 * back by a second install. The first install's app tab sets the name and enabled flag, and the
 * server is polled until both appear. That install then logs out, and a second one, started for
 * the same operator, must hold the branding with no unsaved local changes.
 */
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.Main.WhiteLabeling;
using GalriVio.Client.WhiteLabelingLibrary.Services;
using GalriVio.LicensingLibrary.Core;
using GalriVio.Tests.Auth;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Tests.WhiteLabel;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class WhiteLabelingTests
{
    [Fact]
    public async Task Branding_saved_on_the_white_labelling_page_is_on_the_server_and_read_back_by_another_install()
    {
        await using var api = await ApiStandInServer.StartAsync();
        var first = await (await Operator.SignInAsync(api)).StartWithOwnSignInAsync(ProgramServices.NewFolder(), LicenseFeatureKeys.WhiteLabeling);
        // The page's app tab.
        var app = first.GetRequiredService<WhiteLabelingAppViewModel>();
        app.LoadSettings();
        // No save method is called; the test relies on these property setters storing the
        // branding.
        app.AppName = "Acme Booth";
        app.WhiteLabelEnabled = true;

        var op = await Operator.SignInAsync(api);
        // Polls the server's white-label record, passing version 0, until the name and enabled
        // flag both match.
        await Operator.Until(async () => (await op.PostAsync("userdata/getwhitelabeling", new { currentServerVersion = 0 }))["whiteLabel"] is { } saved
            && (string?)saved["appName"] == "Acme Booth" && (bool?)saved["enabled"] == true, 30, "the branding to reach the stand-in");
        // The first install logs out before the second one starts.
        await first.GetRequiredService<IAuthService>().LogoutAsync();

        var second = await op.StartAsync(ProgramServices.NewFolder(), LicenseFeatureKeys.WhiteLabeling);
        var branding = second.GetRequiredService<WhiteLabelService>();
        await Operator.Until(() => branding.GetCurrent().ResponseObject?.ActiveSettings?.AppName == "Acme Booth");
        Assert.True(branding.GetCurrent().ResponseObject!.ActiveSettings!.Enabled);
        // IsDirty false means the second install holds the server's copy with no local changes.
        Assert.False(branding.GetCurrent().ResponseObject!.IsDirty);
    }
}
