using System.Net.Http.Json;
using System.Text.Json.Nodes;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Api;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Pages;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.LicensingLibrary.Core;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.Tests.Auth;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using SkiaSharp;

namespace GalriVio.Tests;

/// <summary>
/// The operator behind the sign-in: signed in against the API stand-in (the e-mail code sign-in for real, its tokens)
/// or offline (no server here: a session that holds while its token runs), the program's services for that user with
/// the session and the test's plan stored as the sign-in stores them, online when there is a server, and the sign-in
/// announced to the services that wait for it; and the waits for what those services do.
/// </summary>
internal sealed class Operator(ApiStandInServer? api, string userId, string accessToken, string? refreshToken)
{
    private const string Email = "ada@example.com";

    public string UserId => userId;

    public static async Task<Operator> SignInAsync(ApiStandInServer api)
    {
        using var http = new HttpClient { BaseAddress = new Uri(api.Url) };
        (await http.PostAsJsonAsync("auth/sendotp", new { email = Email })).EnsureSuccessStatusCode();
        var session = (await (await http.PostAsJsonAsync("auth/verifyotp", new { email = Email, code = api.LastCodeSentTo(Email) }))
            .Content.ReadFromJsonAsync<JsonObject>())!;
        return new Operator(api, (string)session["user"]!["id"]!, (string)session["accessToken"]!, (string)session["refreshToken"]!);
    }

    /// <summary>An operator who signed in before, with no server here.</summary>
    public static Operator Offline()
    {
        var userId = "user-" + Guid.NewGuid().ToString("N");
        return new Operator(null, userId, "token-" + userId, null);
    }

    /// <summary>The program's services in <paramref name="folder"/> (an install) with the signed-in user stood in,
    /// signed in with the plan's features.</summary>
    public Task<IServiceProvider> StartAsync(string folder, params string[] planFeatures) => StartAsync(folder, null, planFeatures);

    /// <summary>The same, with a library that no page of the program reaches joined by its own registrations.</summary>
    public async Task<IServiceProvider> StartAsync(string folder, Action<IServiceCollection>? registrations, params string[] planFeatures)
    {
        var sp = ProgramServices.Build(folder, userId, registrations);
        StoreSession(sp, planFeatures);
        await OnlineAsync(sp);
        ((ProgramServices.SignedIn)sp.GetRequiredService<IAuthReadOnly>()).SignIn();
        return sp;
    }

    /// <summary>
    /// An install whose sign-in is the program's own (so that it can sign out): its services signed out as the
    /// program starts (<paramref name="atStart"/> runs what the program's start runs with them), the session stored,
    /// resumed at start as the sign-in page resumes it while the check for a connection fails (the stand-in's account
    /// is behind the paywall, so a refresh would not sign it in), the settings on screen, then online once the check
    /// (every 15 s) reaches the stand-in.
    /// </summary>
    public async Task<IServiceProvider> StartWithOwnSignInAsync(string folder, Action<IServiceProvider>? atStart, params string[] planFeatures)
    {
        Environment.SetEnvironmentVariable("GALRIVIO_CONNECTIVITY_URL", LoopbackSettings.Nowhere);
        var sp = ProgramServices.Build(folder, userId: null);
        atStart?.Invoke(sp);
        StoreSession(sp, planFeatures);
        // Started as the program's start starts it (its eager PhotoBoothSettings resolves the navigation).
        sp.GetRequiredService<ISecureNavigationService>();
        var auth = sp.GetRequiredService<IAuthService>();
        await auth.AutoLoginAsync();
        Assert.True(auth.IsLoggedin);
        await Until(() => Application.Current!.Windows[0].Page is SettingsShell);
        await OnlineAsync(sp);
        return sp;
    }

    public Task<IServiceProvider> StartWithOwnSignInAsync(string folder, params string[] planFeatures) => StartWithOwnSignInAsync(folder, null, planFeatures);

    /// <summary>The booth as the operator readies it for the guests: a new install with the program's own sign-in, an
    /// event current (on the stand-in, when there is one) and the webcam stand-in, showing one teal picture, open.</summary>
    public async Task<IServiceProvider> StartBoothAsync(Action<IServiceProvider>? atStart, params string[] planFeatures)
    {
        Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", ProgramServices.PictureFolder(SKColors.Teal));
        var sp = await StartWithOwnSignInAsync(ProgramServices.NewFolder(), atStart, planFeatures);
        await NewEventAsync(sp, "Launch party");
        await OpenWebcamAsync(sp);
        return sp;
    }

    public Task<IServiceProvider> StartBoothAsync(params string[] planFeatures) => StartBoothAsync(null, planFeatures);

    private async Task OnlineAsync(IServiceProvider sp)
    {
        if (api is null)
            return;
        Environment.SetEnvironmentVariable("GALRIVIO_CONNECTIVITY_URL", api.Url);
        var connectivity = sp.GetRequiredService<IInternetConnectivityService>();
        await Until(() => connectivity.IsConnected);
    }

    private void StoreSession(IServiceProvider sp, string[] planFeatures)
    {
        var plan = new LicensePlan();
        plan.AllowedFeaturesList.AddRange(planFeatures);
        Assert.True(sp.GetRequiredService<IDeviceLicenseInfoManager>().SetValues(new LocalTokenInfo
        {
            Success = true,
            AccessToken = accessToken,
            RefreshToken = refreshToken,
            ExpiresAt = DateTime.UtcNow.AddHours(1),
            User = new LocalUserInfo { Id = userId, Email = Email, FirstName = "Ada", LastName = "Operator" },
            Subscription = new LocalSubscriptionInfo { CurrentPeriodEnd = DateTime.UtcNow.AddDays(30) },
            Plan = plan,
        }, remember: true).Success);
        sp.GetRequiredService<IAccountInfoManager>().SetValues(new AccountInfo { UserId = userId, Email = Email, Name = "Ada", Surname = "Operator" });
    }

    /// <summary>A new event, current; online, once the sync has made it on the stand-in (it has its cloud id).</summary>
    public async Task<EventLocalEntity> NewEventAsync(IServiceProvider sp, string name)
    {
        var events = sp.GetRequiredService<EventManagementService>();
        var ev = events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = name }, EventTypeSelection = new EventTypeSelection { ClassicPhoto = true } }, "")!;
        events.SetCurrentEvent(ev.LocalId);
        if (api is not null)
            await Until(() => !string.IsNullOrEmpty(events.CurrentEvent?.CloudId));
        return events.CurrentEvent!;
    }

    /// <summary>The booth's one camera, the webcam stand-in, opened.</summary>
    public static async Task OpenWebcamAsync(IServiceProvider sp)
    {
        var capture = sp.GetRequiredService<ICaptureService>();
        Assert.NotNull(await capture.OpenAsync(Assert.Single(await capture.EnumerateAllAsync())));
    }

    /// <summary>Starts a mode as the settings sidebar's run button does, on the UI thread.</summary>
    public static Task StartRunModeAsync(IServiceProvider sp, string titleKey)
    {
        var layout = sp.GetRequiredService<SettingsLayoutViewModel>();
        return ProgramServices.OnUiThread(() => layout.StartRunModeAsync(layout.RunModes.Single(m => m.TitleKey == titleKey)));
    }

    /// <summary>A guest's session in the mode as the guest takes one: the mode button, the template picked as the
    /// template page does (the event's one junction, or the one given), every capture taken and accepted, the session done.</summary>
    public static async Task<SessionResultEntity> RunSessionAsync(IServiceProvider sp, SessionStartModeFormat mode, int seconds = 120, int? junctionId = null)
    {
        var (templates, session) = (sp.GetRequiredService<TemplateService>(), sp.GetRequiredService<SessionManagerService>());
        // The event's template galleries fill on the UI thread before a guest reaches the mode buttons.
        await Until(() => templates.PhotoCaptureTemplatesOfCurrentEvent.Count + templates.VideoCaptureGifTemplatesOfCurrentEvent.Count > 0, 20,
            "the event's templates to reach its galleries");
        var done = new TaskCompletionSource<SessionResultEntity>(TaskCreationOptions.RunContinuationsAsynchronously);
        session.SessionCompleted += (_, s) => done.TrySetResult(s);
        session.StartNewSession(mode);
        int junction = junctionId ?? Assert.Single(templates.TemplateEventJunctionRepository.GetAll()).LocalId;
        for (int picks = 0; picks < 3 && (session.IsTemplateNeeded || session.IsGifTemplateNeeded); picks++)
            session.SetTemplateByJuncId(junction);
        Assert.False(session.IsTemplateNeeded || session.IsGifTemplateNeeded, "no template was chosen");
        while (session.CaptureResultToComplete != null) await session.CaptureAsync();
        session.AcceptCapture();
        var result = await done.Task.WaitAsync(TimeSpan.FromSeconds(seconds));
        Assert.Equal((SessionProcessStatus.Completed, SessionResultCode.Success), (result.ProcessStatus, result.ResultCode));
        Assert.True(session.IsSessionCompleted, "the capture flow would not see the session done");
        return result;
    }

    /// <summary>Waits for what the sync loops and the connectivity check do (they turn every 10 and 15 s), or the page.</summary>
    public static Task Until(Func<bool> condition, int seconds = 120, string what = "the condition")
        => Until(() => Task.FromResult(condition()), seconds, what);

    /// <summary>The same for a condition that asks the stand-in.</summary>
    public static async Task Until(Func<Task<bool>> condition, int seconds = 120, string what = "the condition")
    {
        for (var waited = 0; !await condition(); waited += 100)
        {
            Assert.True(waited < seconds * 1000, "timed out waiting for " + what);
            await Task.Delay(100);
        }
    }

    /// <summary>Waits until the event on the stand-in holds the setting with this value, as the kiosk saved it.</summary>
    public Task UntilEventSettingAsync(string cloudId, string key, string value) => Until(async () =>
        ((await PostAsync("userdata/getevent", new { cloudId }))["event"]?["settings"] as JsonArray)?.Any(s => (string?)s?["key"] == key && (string?)s?["value"] == value) == true,
        45, $"the event's {key} to reach the stand-in");

    /// <summary>A call to the stand-in as this user.</summary>
    public async Task<JsonObject> PostAsync(string path, object body)
    {
        using var http = new HttpClient { BaseAddress = new Uri(api!.Url) };
        http.DefaultRequestHeaders.Add("AccessToken", accessToken);
        var answer = await (body is HttpContent content ? http.PostAsync(path, content) : http.PostAsJsonAsync(path, body));
        return (await answer.Content.ReadFromJsonAsync<JsonObject>())!;
    }
}
