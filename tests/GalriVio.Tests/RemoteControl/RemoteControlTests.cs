using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Bunit;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor;
using GalriVio.Client.BarcodeLibrary.Services;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Layout;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Services;
using GalriVio.Tests.Auth;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Color = System.Drawing.Color;

namespace GalriVio.Tests.RemoteControl;

/// <summary>Remote control through the API stand-in's hub: the operator's remote and a guest's phone.</summary>
[Collection(ProgramServices.Collection)]
public class RemoteControlTests
{
    private static BunitContext Web(IServiceProvider sp)
    {
        var web = new BunitContext();
        web.JSInterop.Mode = JSRuntimeMode.Loose;
        web.Services.AddFallbackServiceProvider(sp);
        return web;
    }

    private static string QrOf(string url, Color modules, Color background)
        => "data:image/png;base64," + Convert.ToBase64String(BarcodeGenerator.GenerateQrPng(url, modules, background));

    [Fact]
    public async Task The_operator_starts_pauses_and_resumes_the_booth_through_the_hub_and_hears_each_result()
    {
        await using var api = await ApiStandInServer.StartAsync();
        var sp = await RemoteKiosk.StartAsync(api);
        var pause = sp.GetRequiredService<AppPauseManager>();
        using var web = Web(sp);
        // The operator scans the link's QR on the Remote Control page: the link's code joins the remote to this kiosk.
        var operatorQr = RemoteKiosk.SwitchOn(web);
        var channel = RemoteKiosk.ChannelOf(sp);
        Assert.Equal(QrOf(api.Url + "pages/operator/" + channel, Color.Black, Color.White), operatorQr.GetAttribute("src"));
        await using var remote = await OperatorRemote.ConnectAsync(api, channel);
        // The settings on screen: the kiosk offers the run modes.
        web.Render<SettingsLayout>(p => p.Add(l => l.Body, (RenderFragment)(_ => { })));
        var settings = await remote.StateAsync(s => s.ScreenKey == "settings" && s.Actions.Count > 0);
        Assert.Equal("op_run_photobooth", settings.Actions[0].Id);

        // Pause is the booth's: refused in the settings, with the reason.
        var refused = await remote.RunAsync("op_pause", settings);
        Assert.Equal((false, "action_not_available"), (refused.Accepted, refused.Reason));

        Assert.True((await remote.RunAsync("op_run_photobooth", settings)).Accepted);
        Assert.IsType<KioskPage>(Application.Current!.Windows[0].Page);
        var booth = await remote.StateAsync(s => s.Actions.Any(a => a.Id == "op_pause"));
        Assert.True((await remote.RunAsync("op_pause", booth)).Accepted);
        Assert.True(pause.IsPaused);
        var paused = await remote.StateAsync(s => s.Actions.Any(a => a.Id == "op_resume"));
        Assert.Equal("pause", paused.ScreenKey);
        Assert.True((await remote.RunAsync("op_resume", paused)).Accepted);
        Assert.False(pause.IsPaused);
    }

    [Fact]
    public async Task The_welcome_screen_shows_the_guest_ticket_QR_and_the_guests_photo_is_the_sessions_capture()
    {
        await using var api = await ApiStandInServer.StartAsync();
        var sp = await RemoteKiosk.StartAsync(api);
        var layout = sp.GetRequiredService<SettingsLayoutViewModel>();
        using var web = Web(sp);
        RemoteKiosk.SwitchOn(web);
        await ProgramServices.OnUiThread(() => layout.StartRunModeAsync(layout.RunModes.Single(m => m.TitleKey == "RunAsPhotoBooth")));
        await using var remote = await OperatorRemote.ConnectAsync(api, RemoteKiosk.ChannelOf(sp));
        var welcome = web.Render<WelcomeScreen>();

        // The QR names the guest page of the ticket the stand-in issued for this kiosk.
        var qr = welcome.WaitForElement(".remote-guest-qr img", TimeSpan.FromSeconds(20));
        var ticket = Path.GetFileNameWithoutExtension(Assert.Single(Directory.GetFiles(Path.Combine(api.Folder, "records"), "*.json", SearchOption.AllDirectories), f => Path.GetFileName(Path.GetDirectoryName(f)) == "ticket"));
        Assert.Equal(QrOf(api.Url + "pages/guest/" + ticket, Color.White, Color.Transparent), qr.GetAttribute("src"));

        // The guest chooses to upload from the phone (the welcome screen's remote action), then sends the photo with the ticket.
        var offered = await remote.StateAsync(s => s.ScreenKey == "welcomescreen" && s.Actions.Any(a => a.Id == WelcomeRemoteScreen.ActionUpload));
        Assert.True((await remote.RunAsync(WelcomeRemoteScreen.ActionUpload, offered)).Accepted);
        var photo = RemoteKiosk.Photo();
        using var http = new HttpClient { BaseAddress = new Uri(api.Url) };
        var upload = (await (await http.PostAsJsonAsync("remote/guest/upload/start", new { ticketId = ticket, fileSizeBytes = photo.Length, mediaType = 0, fileExtension = ".png" })).Content.ReadFromJsonAsync<JsonObject>())!;
        var chunk = new MultipartFormDataContent { { new StringContent(ticket), "ticket" }, { new StringContent((string)upload["uploadId"]!), "uploadid" }, { new StringContent("0"), "chunkindex" }, { new ByteArrayContent(photo), "chunk", "chunk.bin" } };
        (await http.PostAsync("remote/guest/upload/chunk", chunk)).EnsureSuccessStatusCode();
        (await http.PostAsJsonAsync("remote/guest/upload/complete", new { ticketId = ticket, uploadId = (string)upload["uploadId"]!, captureIndex = 0 })).EnsureSuccessStatusCode();

        // The shooting page takes the capture from the guest's phone: the announced media, pulled by its cloud id.
        var sessions = sp.GetRequiredService<SessionManagerService>();
        var shooting = sp.GetRequiredService<ShootingPageBlazorViewModel>();
        Assert.True(shooting.IsGuestRemoteCapture);
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        var media = await sp.GetRequiredService<RemoteGuestMediaService>().WaitForCaptureMediaAsync(0, timeout.Token);
        Assert.Equal(photo, File.ReadAllBytes(media!.LocalPath));
        Assert.True(await shooting.CaptureFromGuestMediaAsync(timeout.Token));
        Assert.Null(sessions.CaptureResultToComplete);
    }
}
