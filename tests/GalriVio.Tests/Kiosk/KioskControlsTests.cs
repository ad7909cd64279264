using Bunit;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor;
using GalriVio.Client.InAppLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.ViewModels;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.ViewModels.EventManagement;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Pages;
using GalriVio.LicensingLibrary.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace GalriVio.Tests.Kiosk;

/// <summary>The booth's own controls: the operator's PIN in front of the settings and the idle session timeout.</summary>
[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class KioskControlsTests
{
    /// <summary>The operator, the booth started from the settings as the sidebar's run button starts it.</summary>
    private static async Task<IServiceProvider> BoothAsync()
    {
        var sp = await Operator.Offline().StartBoothAsync(LicenseFeatureKeys.Webcam);
        await Operator.StartRunModeAsync(sp, "RunAsPhotoBooth");
        Assert.IsType<KioskPage>(Application.Current!.Windows[0].Page);
        return sp;
    }

    [Fact]
    public async Task The_right_PIN_opens_the_settings_and_a_wrong_one_is_refused()
    {
        var sp = await BoothAsync();
        await sp.GetRequiredService<ISettingsService>().SaveSettingAsync("PinCode", "2468");
        using var web = ProgramServices.Web(sp);
        var lockIcon = web.Render<DashboardButtonComponent>();
        // Each digit is found and typed in one turn of the renderer: the panel draws itself again as it opens.
        async Task Enter(string pin)
        {
            for (var i = 0; i < pin.Length; i++)
            {
                var digit = i;
                await lockIcon.InvokeAsync(() => lockIcon.FindAll(".pin-input")[digit].Input(pin[digit].ToString()));
            }
        }

        await lockIcon.InvokeAsync(() => lockIcon.Find(".booth-lock").Click());
        await Enter("1357");
        lockIcon.WaitForAssertion(() => Assert.NotNull(lockIcon.Find(".pin-error")));
        Assert.IsType<KioskPage>(Application.Current!.Windows[0].Page);

        await Enter("2468");
        await Operator.Until(() => Application.Current!.Windows[0].Page is SettingsShell);
        Assert.Empty(lockIcon.FindAll(".pin-overlay"));
    }

    [Fact]
    public async Task An_idle_session_ends_at_the_timeout()
    {
        var sp = await BoothAsync();
        // The kiosk tab's session timeout, its shortest: 11 s, the warning 10 s before it.
        sp.GetRequiredService<EventSettingsKioskViewModel>().SessionTimeoutSeconds = "11";
        var sessions = sp.GetRequiredService<SessionManagerService>();
        var welcome = sp.GetRequiredService<WelcomeScreenViewModel>();
        var ended = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        sessions.SessionCompleted += (_, _) => ended.TrySetResult();

        // The guest's tap on the photo button, on the UI thread as the page's events run; then nothing.
        ProgramServices.OnUiThread(() => { welcome.StartPhotoSession(); return 0; });
        Assert.NotNull(sessions.CurrentResult);
        var started = DateTime.UtcNow;

        await ended.Task.WaitAsync(TimeSpan.FromSeconds(30));
        Assert.True(DateTime.UtcNow - started >= TimeSpan.FromSeconds(10), "the session ended before its timeout");
        Assert.Null(sessions.CurrentResult);
    }
}
