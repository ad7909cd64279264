using System.Net.Http.Json;
using System.Text.Json.Nodes;
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Api;
using GalriVio.Client.SettingsLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.LicensingLibrary.Core;
using GalriVio.Tests.Auth;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Tests.Events;

/// <summary>The operator signed in against the API stand-in: the e-mail code sign-in for real (its tokens), the
/// program's services for that user with the session and the test's plan stored as the sign-in stores them, online,
/// and the sign-in announced to the services that wait for it.</summary>
internal sealed class CloudOperator(ApiStandInServer api, string userId, string accessToken, string refreshToken)
{
    private const string Email = "ada@example.com";

    public string UserId => userId;

    public static async Task<CloudOperator> SignInAsync(ApiStandInServer api)
    {
        using var http = new HttpClient { BaseAddress = new Uri(api.Url) };
        (await http.PostAsJsonAsync("auth/sendotp", new { email = Email })).EnsureSuccessStatusCode();
        var session = (await (await http.PostAsJsonAsync("auth/verifyotp", new { email = Email, code = api.LastCodeSentTo(Email) }))
            .Content.ReadFromJsonAsync<JsonObject>())!;
        return new CloudOperator(api, (string)session["user"]!["id"]!, (string)session["accessToken"]!, (string)session["refreshToken"]!);
    }

    /// <summary>The program's services in <paramref name="folder"/> (an install), signed in with the plan's features.</summary>
    public Task<IServiceProvider> StartAsync(string folder, params string[] planFeatures) => StartAsync(folder, null, planFeatures);

    /// <summary>The same, with a library that no page of the program reaches joined by its own registrations.</summary>
    public async Task<IServiceProvider> StartAsync(string folder, Action<IServiceCollection>? registrations, params string[] planFeatures)
    {
        var sp = ProgramServices.Build(folder, userId, registrations);
        StoreSession(sp, planFeatures);
        var connectivity = sp.GetRequiredService<IInternetConnectivityService>();
        await Until(() => connectivity.IsConnected);
        ((ProgramServices.SignedIn)sp.GetRequiredService<IAuthReadOnly>()).SignIn();
        return sp;
    }

    /// <summary>
    /// An install whose sign-in is the program's own (so that it can sign out): its services signed out as the
    /// program starts, the session stored, resumed at start as the sign-in page resumes it while the check for a
    /// connection fails (the stand-in's account is behind the paywall, so a refresh would not sign it in), then
    /// online once the check (every 15 s) reaches the stand-in.
    /// </summary>
    public async Task<IServiceProvider> StartWithOwnSignInAsync(string folder, params string[] planFeatures)
    {
        Environment.SetEnvironmentVariable("GALRIVIO_CONNECTIVITY_URL", LoopbackSettings.Nowhere);
        var sp = ProgramServices.Build(folder, userId: null);
        StoreSession(sp, planFeatures);
        sp.GetRequiredService<ISecureNavigationService>();
        var auth = sp.GetRequiredService<IAuthService>();
        await auth.AutoLoginAsync();
        Assert.True(auth.IsLoggedin);
        Environment.SetEnvironmentVariable("GALRIVIO_CONNECTIVITY_URL", api.Url);
        var connectivity = sp.GetRequiredService<IInternetConnectivityService>();
        await Until(() => connectivity.IsConnected);
        return sp;
    }

    private void StoreSession(IServiceProvider sp, params string[] planFeatures)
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

    /// <summary>A new event, current, once the sync has made it on the stand-in (it has its cloud id).</summary>
    public static async Task<EventLocalEntity> NewEventAsync(IServiceProvider sp, string name)
    {
        var events = sp.GetRequiredService<EventManagementService>();
        var ev = events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = name }, EventTypeSelection = new EventTypeSelection { ClassicPhoto = true } }, "")!;
        events.SetCurrentEvent(ev.LocalId);
        await Until(() => !string.IsNullOrEmpty(events.CurrentEvent?.CloudId));
        return events.CurrentEvent!;
    }

    /// <summary>Waits for what the sync loops and the connectivity check do (they turn every 10 and 15 s).</summary>
    public static async Task Until(Func<bool> condition)
    {
        for (var waited = 0; !condition(); waited += 100)
        {
            Assert.True(waited < 45_000, "timed out");
            await Task.Delay(100);
        }
    }

    /// <summary>Waits until the event on the stand-in holds the setting with this value, as the kiosk saved it.</summary>
    public async Task UntilEventSettingAsync(string cloudId, string key, string value)
    {
        for (var waited = 0; ; waited += 500)
        {
            var ev = await PostAsync("userdata/getevent", new { cloudId });
            if ((ev["event"]?["settings"] as JsonArray)?.Any(s => (string?)s?["key"] == key && (string?)s?["value"] == value) == true)
                return;
            Assert.True(waited < 45_000, $"the event's {key} did not reach the stand-in");
            await Task.Delay(500);
        }
    }

    /// <summary>A call to the stand-in as this user.</summary>
    public async Task<JsonObject> PostAsync(string path, object body)
    {
        using var http = new HttpClient { BaseAddress = new Uri(api.Url) };
        http.DefaultRequestHeaders.Add("AccessToken", accessToken);
        return (await (await http.PostAsJsonAsync(path, body)).Content.ReadFromJsonAsync<JsonObject>())!;
    }
}
