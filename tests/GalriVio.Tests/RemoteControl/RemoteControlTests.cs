using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using Bunit;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor;
using GalriVio.Client.BarcodeLibrary.Services;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;
using GalriVio.Client.RemoteControlLibrary.Interfaces;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Extensions;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Layout;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Services;
using GalriVio.LicensingLibrary.Core;
using GalriVio.RemoteControlLibrary.Core.Models;
using GalriVio.Tests.Auth;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using SkiaSharp;
using Color = System.Drawing.Color;

namespace GalriVio.Tests.RemoteControl;

/// <summary>Remote control through the API stand-in's hub: the operator's remote and a guest's phone.</summary>
[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class RemoteControlTests
{
    /// <summary>
    /// The booth against the API stand-in with remote control on. The operator signs in by e-mail code; the stand-in's
    /// account has no plan (its sign-in always asks for the paywall), so the session is stored as the sign-in stores it
    /// with the test's plan and resumed at start before the network is up, as a booth that starts offline. Then the
    /// network comes: the sign-in's watchers start the syncs and an event is made current and synced (its cloud id).
    /// Remote control is started as the program's start starts it: it connects once an event is synced and a toggle is on.
    /// </summary>
    private static async Task<IServiceProvider> KioskAsync(ApiStandInServer api)
        => await (await Operator.SignInAsync(api)).StartBoothAsync(RemoteControlUiExtensions.StartRemoteControl, LicenseFeatureKeys.Webcam, LicenseFeatureKeys.RemoteControl);

    /// <summary>The operator switches on operator and guest control on the Remote Control page (/remotecontrol);
    /// the page shows the operator link's QR once the kiosk is connected.</summary>
    private static async Task<AngleSharp.Dom.IElement> SwitchOn(BunitContext web)
    {
        var page = web.Render<RemoteControlSettings>();
        await page.InvokeAsync(() => page.FindAll(".toggle-switch input")[0].Change(true));
        await page.InvokeAsync(() => page.FindAll(".toggle-switch input")[1].Change(true));
        return page.WaitForElement("img[alt=QR]", TimeSpan.FromSeconds(20));
    }

    private static string ChannelOf(IServiceProvider sp) => sp.GetRequiredService<IRemoteControlTransport>().KioskChannelId!;

    private static string QrOf(string url, Color modules, Color background)
        => "data:image/png;base64," + Convert.ToBase64String(BarcodeGenerator.GenerateQrPng(url, modules, background));

    [Fact]
    public async Task The_operator_starts_pauses_and_resumes_the_booth_through_the_hub_and_hears_each_result()
    {
        await using var api = await ApiStandInServer.StartAsync();
        var sp = await KioskAsync(api);
        var pause = sp.GetRequiredService<AppPauseManager>();
        using var web = ProgramServices.Web(sp);
        // The operator scans the link's QR on the Remote Control page: the link's code joins the remote to this kiosk.
        var operatorQr = await SwitchOn(web);
        var channel = ChannelOf(sp);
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
        var sp = await KioskAsync(api);
        using var web = ProgramServices.Web(sp);
        await SwitchOn(web);
        await Operator.StartRunModeAsync(sp, "RunAsPhotoBooth");
        await using var remote = await OperatorRemote.ConnectAsync(api, ChannelOf(sp));
        var welcome = web.Render<WelcomeScreen>();

        // The QR names the guest page of the ticket the stand-in issued for this kiosk.
        var qr = welcome.WaitForElement(".remote-guest-qr img", TimeSpan.FromSeconds(20));
        var ticket = Path.GetFileNameWithoutExtension(Assert.Single(Directory.GetFiles(Path.Combine(api.Folder, "records"), "*.json", SearchOption.AllDirectories), f => Path.GetFileName(Path.GetDirectoryName(f)) == "ticket"));
        Assert.Equal(QrOf(api.Url + "pages/guest/" + ticket, Color.White, Color.Transparent), qr.GetAttribute("src"));

        // The guest chooses to upload from the phone (the welcome screen's remote action), then sends the photo with the ticket.
        var offered = await remote.StateAsync(s => s.ScreenKey == "welcomescreen" && s.Actions.Any(a => a.Id == WelcomeRemoteScreen.ActionUpload));
        Assert.True((await remote.RunAsync(WelcomeRemoteScreen.ActionUpload, offered)).Accepted);
        var photo = File.ReadAllBytes(Path.Combine(ProgramServices.PictureFolder(SKColors.Gold), "frame.png"));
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

/// <summary>The operator's remote: joins the hub with its link's code, hears the kiosk's states and results, sends commands.</summary>
internal sealed class OperatorRemote : IAsyncDisposable
{
    private readonly HubConnection _hub;
    private readonly Channel<KioskState> _states = Channel.CreateUnbounded<KioskState>();
    private readonly Channel<CommandResult> _results = Channel.CreateUnbounded<CommandResult>();
    private int _commands;

    private OperatorRemote(HubConnection hub)
    {
        _hub = hub;
        _hub.On<KioskState>("KioskState", s => _states.Writer.TryWrite(s));
        _hub.On<CommandResult>("CommandResult", r => _results.Writer.TryWrite(r));
    }

    public static async Task<OperatorRemote> ConnectAsync(ApiStandInServer api, string kioskChannelId)
    {
        var remote = new OperatorRemote(new HubConnectionBuilder().WithUrl(api.Url + "hubs/remote?operatorCode=" + kioskChannelId).Build());
        await remote._hub.StartAsync();
        return remote;
    }

    /// <summary>The next state the kiosk publishes that fits.</summary>
    public async Task<KioskState> StateAsync(Func<KioskState, bool> fits)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        while (true)
        {
            var state = await _states.Reader.ReadAsync(timeout.Token);
            if (fits(state)) return state;
        }
    }

    /// <summary>Sends the action of the state it was offered in and waits for the kiosk's result.</summary>
    public async Task<CommandResult> RunAsync(string actionId, KioskState state)
    {
        var id = "command-" + ++_commands;
        await _hub.SendAsync("SendCommand", new RemoteCommand { CommandId = id, StateVersion = state.StateVersion, ActionId = actionId });
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        while (true)
        {
            var result = await _results.Reader.ReadAsync(timeout.Token);
            if (result.CommandId == id) return result;
        }
    }

    public ValueTask DisposeAsync() => _hub.DisposeAsync();
}
