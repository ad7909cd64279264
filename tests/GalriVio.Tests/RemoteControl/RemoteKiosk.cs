using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using Bunit;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.RemoteControlLibrary.Interfaces;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.RemoteControlLibrary.UI.MAUI.Extensions;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Api;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Pages;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.LicensingLibrary.Core;
using GalriVio.RemoteControlLibrary.Core.Models;
using GalriVio.Tests.Auth;
using GalriVio.Tests.Booth;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using SkiaSharp;

namespace GalriVio.Tests.RemoteControl;

/// <summary>
/// The booth against the API stand-in with remote control on. The operator signs in by e-mail code; the stand-in's
/// account has no plan (its sign-in always asks for the paywall), so the session is stored as the sign-in stores it
/// with the test's plan and resumed at start before the network is up, as a booth that starts offline. Then the
/// network comes: the sign-in's watchers start the syncs and an event is made current and synced (its cloud id).
/// Remote control is started as the program's start starts it.
/// </summary>
internal static class RemoteKiosk
{
    public const string Email = "ada@example.com";

    public static byte[] Photo()
    {
        using var frame = new SKBitmap(64, 48);
        frame.Erase(SKColors.Gold);
        return frame.Encode(SKEncodedImageFormat.Png, 100).ToArray();
    }

    public static async Task<IServiceProvider> StartAsync(ApiStandInServer api)
    {
        using var http = new HttpClient { BaseAddress = new Uri(api.Url) };
        await http.PostAsJsonAsync("auth/sendotp", new { email = Email });
        var session = (await (await http.PostAsJsonAsync("auth/verifyotp", new { email = Email, code = api.LastCodeSentTo(Email) }))
            .Content.ReadFromJsonAsync<JsonObject>())!;
        var userId = (string)session["user"]!["id"]!;

        var pictures = Directory.CreateDirectory(ProgramServices.NewFolder()).FullName;
        File.WriteAllBytes(Path.Combine(pictures, "frame.png"), Photo());
        Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", pictures);
        Environment.SetEnvironmentVariable("GALRIVIO_CONNECTIVITY_URL", LoopbackSettings.Nowhere);
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), userId);
        // As the program's start starts it: it connects once an event is synced and a toggle is on.
        RemoteControlUiExtensions.StartRemoteControl(sp);
        Assert.True(sp.GetRequiredService<IDeviceLicenseInfoManager>().SetValues(new LocalTokenInfo
        {
            Success = true,
            AccessToken = (string)session["accessToken"]!,
            RefreshToken = (string)session["refreshToken"]!,
            ExpiresAt = DateTime.UtcNow.AddHours(1),
            User = new LocalUserInfo { Id = userId, Email = Email, FirstName = "Ada", LastName = "Operator" },
            Subscription = new LocalSubscriptionInfo { CurrentPeriodEnd = DateTime.UtcNow.AddDays(30) },
            Plan = new LicensePlan { AllowedFeaturesList = { LicenseFeatureKeys.Webcam, LicenseFeatureKeys.RemoteControl } },
        }, remember: true).Success);
        sp.GetRequiredService<IAccountInfoManager>().SetValues(new AccountInfo { UserId = userId, Email = Email, Name = "Ada", Surname = "Operator" });
        sp.GetRequiredService<ISecureNavigationService>();
        await sp.GetRequiredService<IAuthService>().AutoLoginAsync();
        await SignedInOperator.Until(() => Application.Current!.Windows[0].Page is SettingsShell);

        Environment.SetEnvironmentVariable("GALRIVIO_CONNECTIVITY_URL", api.Url);
        var connectivity = sp.GetRequiredService<IInternetConnectivityService>();
        await SignedInOperator.Until(() => connectivity.IsConnected);
        ((ProgramServices.SignedIn)sp.GetRequiredService<IAuthReadOnly>()).SignIn();

        var events = sp.GetRequiredService<EventManagementService>();
        var ev = events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Launch party" }, EventTypeSelection = new EventTypeSelection { ClassicPhoto = true } }, "")!;
        events.SetCurrentEvent(ev.LocalId);
        var capture = sp.GetRequiredService<ICaptureService>();
        Assert.NotNull(await capture.OpenAsync(Assert.Single(await capture.EnumerateAllAsync())));
        await SignedInOperator.Until(() => !string.IsNullOrEmpty(events.CurrentEvent?.CloudId));
        return sp;
    }

    /// <summary>The operator switches on operator and guest control on the Remote Control page (/remotecontrol);
    /// the page shows the operator link's QR once the kiosk is connected.</summary>
    public static AngleSharp.Dom.IElement SwitchOn(BunitContext web)
    {
        var page = web.Render<RemoteControlSettings>();
        page.FindAll(".toggle-switch input")[0].Change(true);
        page.FindAll(".toggle-switch input")[1].Change(true);
        return page.WaitForElement("img[alt=QR]", TimeSpan.FromSeconds(20));
    }

    public static string ChannelOf(IServiceProvider sp) => sp.GetRequiredService<IRemoteControlTransport>().KioskChannelId!;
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
