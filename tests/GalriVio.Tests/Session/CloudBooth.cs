using System.Net.Http.Json;
using System.Text.Json.Nodes;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Api;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.LicensingLibrary.Core;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.Tests.Auth;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;

namespace GalriVio.Tests.Session;

/// <summary>The booth signed in against the API stand-in: the session of an e-mail code sign-in there (its tokens)
/// and the test's plan stored as the sign-in stores them, resumed by the program's own start (AutoLoginAsync) before
/// its connection check has reached the stand-in, then online, so the services that wait for the sign-in run as in
/// the program; an event current on the stand-in and the webcam stand-in (one teal picture) open.</summary>
internal sealed class CloudBooth(ApiStandInServer api, IServiceProvider services, string userId, string accessToken)
{
    public IServiceProvider Services => services;

    public string UserId => userId;

    public static async Task<CloudBooth> StartAsync(ApiStandInServer api)
    {
        var pictures = Directory.CreateDirectory(ProgramServices.NewFolder()).FullName;
        using (var frame = new SKBitmap(64, 48))
        using (var file = File.Create(Path.Combine(pictures, "frame.png")))
        {
            frame.Erase(SKColors.Teal);
            frame.Encode(file, SKEncodedImageFormat.Png, 100);
        }
        Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", pictures);

        const string email = "ada@example.com";
        using var http = new HttpClient { BaseAddress = new Uri(api.Url) };
        (await http.PostAsJsonAsync("auth/sendotp", new { email })).EnsureSuccessStatusCode();
        var session = (await (await http.PostAsJsonAsync("auth/verifyotp", new { email, code = api.LastCodeSentTo(email) }))
            .Content.ReadFromJsonAsync<JsonObject>())!;
        string userId = (string)session["user"]!["id"]!, accessToken = (string)session["accessToken"]!;

        // The connection check has not reached the stand-in yet when the booth starts.
        Environment.SetEnvironmentVariable("GALRIVIO_CONNECTIVITY_URL", LoopbackSettings.Nowhere);
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), userId: null);
        Assert.True(sp.GetRequiredService<IDeviceLicenseInfoManager>().SetValues(new LocalTokenInfo
        {
            Success = true,
            AccessToken = accessToken,
            RefreshToken = (string)session["refreshToken"]!,
            ExpiresAt = DateTime.UtcNow.AddHours(1),
            User = new LocalUserInfo { Id = userId, Email = email, FirstName = "Ada", LastName = "Operator" },
            Subscription = new LocalSubscriptionInfo { CurrentPeriodEnd = DateTime.UtcNow.AddDays(30) },
            Plan = new LicensePlan(),
        }, remember: true).Success);
        sp.GetRequiredService<IAccountInfoManager>().SetValues(new AccountInfo { UserId = userId, Email = email, Name = "Ada", Surname = "Operator" });
        sp.GetRequiredService<ISecureNavigationService>();
        var auth = sp.GetRequiredService<IAuthService>();
        await auth.AutoLoginAsync();
        Assert.True(auth.IsLoggedin);
        Environment.SetEnvironmentVariable("GALRIVIO_CONNECTIVITY_URL", api.Url);
        var connectivity = sp.GetRequiredService<IInternetConnectivityService>();
        await Until(() => connectivity.IsConnected, 30);

        var events = sp.GetRequiredService<EventManagementService>();
        var ev = events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Launch party" }, EventTypeSelection = new EventTypeSelection { ClassicPhoto = true } }, "")!;
        events.SetCurrentEvent(ev.LocalId);
        await Until(() => !string.IsNullOrEmpty(events.CurrentEvent?.CloudId), 30);
        var capture = sp.GetRequiredService<ICaptureService>();
        Assert.NotNull(await capture.OpenAsync(Assert.Single(await capture.EnumerateAllAsync())));
        return new CloudBooth(api, sp, userId, accessToken);
    }

    /// <summary>A photo session as a guest takes one: the mode button, the event's template, the webcam's capture, accepted.</summary>
    public async Task<SessionResultEntity> RunPhotoSessionAsync()
    {
        var (templates, session) = (services.GetRequiredService<TemplateService>(), services.GetRequiredService<SessionManagerService>());
        await Until(() => templates.PhotoCaptureTemplatesOfCurrentEvent.Count > 0, 20);
        var done = new TaskCompletionSource<SessionResultEntity>(TaskCreationOptions.RunContinuationsAsynchronously);
        session.SessionCompleted += (_, s) => done.TrySetResult(s);
        session.StartNewSession(SessionStartModeFormat.Photo);
        int junction = templates.TemplateEventJunctionRepository.GetAll().First().LocalId;
        for (int picks = 0; picks < 3 && session.IsTemplateNeeded; picks++)
            session.SetTemplateByJuncId(junction);
        while (session.CaptureResultToComplete != null) await session.CaptureAsync();
        session.AcceptCapture();
        var result = await done.Task.WaitAsync(TimeSpan.FromSeconds(120));
        Assert.Equal((SessionProcessStatus.Completed, SessionResultCode.Success), (result.ProcessStatus, result.ResultCode));
        return result;
    }

    /// <summary>A call to the stand-in as this user.</summary>
    public async Task<JsonObject> PostAsync(string path, object body)
    {
        using var http = new HttpClient { BaseAddress = new Uri(api.Url) };
        http.DefaultRequestHeaders.Add("AccessToken", accessToken);
        var answer = await (body is HttpContent content ? http.PostAsync(path, content) : http.PostAsJsonAsync(path, body));
        return (await answer.Content.ReadFromJsonAsync<JsonObject>())!;
    }

    public static async Task Until(Func<bool> condition, int seconds = 60)
    {
        for (var waited = 0; !condition(); waited += 100)
        {
            Assert.True(waited < seconds * 1000, "timed out");
            await Task.Delay(100);
        }
    }
}
