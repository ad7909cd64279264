using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Api;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Pages;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.LicensingLibrary.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using SkiaSharp;

namespace GalriVio.Tests.Booth;

/// <summary>The operator behind the sign-in: the program's services with the webcam stand-in, the test's licence and
/// account stored as the sign-in stores them, the stored session resumed as the sign-in page resumes it at start
/// (no server here: it holds while its token runs), the settings on screen, an event current and the webcam selected.</summary>
internal static class SignedInOperator
{
    public static async Task<IServiceProvider> StartAsync(params string[] planFeatures)
    {
        var pictures = Directory.CreateDirectory(ProgramServices.NewFolder()).FullName;
        using (var frame = new SKBitmap(64, 48))
        using (var file = File.Create(Path.Combine(pictures, "frame.png")))
        {
            frame.Erase(SKColors.Gold);
            frame.Encode(file, SKEncodedImageFormat.Png, 100);
        }
        Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", pictures);
        var userId = "user-" + Guid.NewGuid().ToString("N");
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), userId);

        var plan = new LicensePlan();
        plan.AllowedFeaturesList.AddRange(planFeatures);
        Assert.True(sp.GetRequiredService<IDeviceLicenseInfoManager>().SetValues(new LocalTokenInfo
        {
            Success = true,
            AccessToken = "token-" + userId,
            ExpiresAt = DateTime.UtcNow.AddHours(1),
            User = new LocalUserInfo { Id = userId, Email = "ada@example.com", FirstName = "Ada", LastName = "Operator" },
            Subscription = new LocalSubscriptionInfo { CurrentPeriodEnd = DateTime.UtcNow.AddDays(30) },
            Plan = plan,
        }, remember: true).Success);
        sp.GetRequiredService<IAccountInfoManager>().SetValues(new AccountInfo { UserId = userId, Email = "ada@example.com", Name = "Ada", Surname = "Operator" });
        // Started as the program's start starts it (its eager PhotoBoothSettings resolves the navigation).
        sp.GetRequiredService<ISecureNavigationService>();
        await sp.GetRequiredService<IAuthService>().AutoLoginAsync();
        await Until(() => Application.Current!.Windows[0].Page is SettingsShell);

        var events = sp.GetRequiredService<EventManagementService>();
        var ev = events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Launch party" }, EventTypeSelection = new EventTypeSelection { ClassicPhoto = true } }, "")!;
        events.SetCurrentEvent(ev.LocalId);
        var capture = sp.GetRequiredService<ICaptureService>();
        Assert.NotNull(await capture.OpenAsync(Assert.Single(await capture.EnumerateAllAsync())));
        return sp;
    }

    public static async Task Until(Func<bool> condition, int seconds = 20)
    {
        for (var waited = 0; !condition(); waited += 50)
        {
            Assert.True(waited < seconds * 1000, "timed out");
            await Task.Delay(50);
        }
    }
}
