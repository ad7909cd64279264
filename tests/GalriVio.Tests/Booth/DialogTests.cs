/*
 * Renders Blazor components with bUnit over the program's own services. The first test queues two
 * dialogs on BlazorUserDialogService and answers each through UserDialogHost. The second starts an
 * offline booth and signs out through the SettingsLayout user menu. It confirms with Yes and
 * expects AuthShell, the user signed out and no access token left.
 */
using Bunit;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.AuthLibrary.UI.MAUI.Pages;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace GalriVio.Tests.Booth;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class DialogTests
{
    [Fact]
    public async Task The_dialog_component_shows_each_dialog_in_turn_and_its_buttons_end_the_wait()
    {
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var dialogs = sp.GetRequiredService<BlazorUserDialogService>();
        using var web = ProgramServices.Web(sp);
        var host = web.Render<UserDialogHost>();
        var answers = new List<string>();

        // Neither call is awaited: each task stays pending until its dialog is answered, so both
        // are queued before the host shows anything.
        var first = dialogs.ShowDialogMessageAsync(UserDialogNotifierType.Warning, "Delete the event?", "Delete event", "Delete",
            () => { answers.Add("delete"); return Task.CompletedTask; }, "Cancel", () => { answers.Add("cancel"); return Task.CompletedTask; });
        var second = dialogs.ShowDialogMessageAsync(UserDialogNotifierType.Error, "Camera Not Selected", "Start App Error", "OK",
            () => { answers.Add("ok"); return Task.CompletedTask; });

        // WaitForAssertion retries as the host re-renders, since the queued dialog reaches it
        // asynchronously.
        host.WaitForAssertion(() => Assert.Equal("Delete event", host.Find("h3").TextContent));
        Assert.Equal("Delete the event?", host.Find("p").TextContent);
        // The secondary button is expected to be rendered ahead of the primary one.
        Assert.Equal(["Cancel", "Delete"], host.FindAll("button").Select(b => b.TextContent));
        // Clicks go through InvokeAsync so they run on the renderer's dispatcher.
        await host.InvokeAsync(() => host.Find(".user-dialog-primary").Click());
        // The 10-second bound makes a dialog that never ends its wait fail the test.
        await first.WaitAsync(TimeSpan.FromSeconds(10));

        // The later dialog waited behind the first and is shown once it is answered.
        host.WaitForAssertion(() => Assert.Equal("Start App Error", host.Find("h3").TextContent));
        Assert.Equal(["OK"], host.FindAll("button").Select(b => b.TextContent));
        await host.InvokeAsync(() => host.Find(".user-dialog-primary").Click());
        await second.WaitAsync(TimeSpan.FromSeconds(10));

        // Only the primary callbacks ran, in the order the dialogs were answered.
        Assert.Equal(["delete", "ok"], answers);
        host.WaitForAssertion(() => Assert.Empty(host.FindAll(".user-dialog")));
    }

    [Fact]
    public async Task Signing_out_from_the_settings_header_asks_and_once_confirmed_shows_the_sign_in_page()
    {
        var sp = await Operator.Offline().StartBoothAsync();
        using var web = ProgramServices.Web(sp);
        // SettingsLayout takes a Body; an empty fragment is enough to render its header.
        var layout = web.Render<SettingsLayout>(p => p.Add(l => l.Body, (RenderFragment)(_ => { })));

        await layout.InvokeAsync(() => layout.Find(".user-menu").Click());
        await layout.InvokeAsync(() => layout.FindAll(".user-dropdown-link").Single(b => b.TextContent == "Logout").Click());
        layout.WaitForAssertion(() => Assert.Equal("Logout", layout.Find(".user-dialog h3").TextContent));
        Assert.Equal("Yes", layout.Find(".user-dialog-primary").TextContent);
        await layout.InvokeAsync(() => layout.Find(".user-dialog-primary").Click());

        await Operator.Until(() => Application.Current!.Windows[0].Page is AuthShell);
        Assert.False(sp.GetRequiredService<GalriVio.Client.AuthLibrary.Interfaces.IAuthService>().IsLoggedin);
        // The null-conditional chain means a missing licence record or token also passes as signed
        // out.
        Assert.True(string.IsNullOrEmpty(sp.GetRequiredService<IDeviceLicenseInfoManager>().Current?.LicenseData?.AccessToken));
    }
}
