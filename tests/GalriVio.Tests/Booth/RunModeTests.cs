/*
 * Checks what the booth's run modes do to the program's one window and capture flow. Each test
 * starts the program for an offline operator with the webcam feature, then drives a run mode, a
 * restart, a locked booth mode or the hidden-mode PIN panel. It then reads the window's page, the
 * flow's route and the booth settings. The tests share program state through their collection, so
 * anything added to a shared object, such as a handler on the overlay, is removed before the test
 * ends.
 */
using GalriVio.AiPhotoBoothProClassLibrary.Settings;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services;
using GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.UI.MAUI.Models;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Pages;
using GalriVio.LicensingLibrary.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using SkiaSharp;

namespace GalriVio.Tests.Booth;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class RunModeTests
{
    [Fact]
    public async Task Run_as_Photo_Booth_opens_the_booth_at_the_first_step_and_Run_as_Sharing_Screen_as_the_sharing_station()
    {
        var sp = await Operator.Offline().StartBoothAsync(LicenseFeatureKeys.Webcam);
        var window = Application.Current!.Windows[0];
        var flow = sp.GetRequiredService<ICaptureFlowNavigator>();
        var booth = sp.GetRequiredService<PhotoBoothSettings>();

        // Both run modes are started in turn on the same program. The second check therefore shows
        // that switching to the sharing screen sets SharingStationMode and moves the flow to the
        // gallery, while the kiosk page stays.
        await Operator.StartRunModeAsync(sp, "RunAsPhotoBooth");
        Assert.IsType<KioskPage>(window.Page);
        Assert.Equal("welcomescreen", flow.CurrentRoute);
        Assert.False(booth.SharingStationMode);

        await Operator.StartRunModeAsync(sp, "RunAsSharingScreen");
        Assert.IsType<KioskPage>(window.Page);
        Assert.True(booth.SharingStationMode);
        Assert.Equal("gallery", flow.CurrentRoute);
    }

    [Fact]
    public async Task After_a_restart_the_event_the_store_lists_first_is_current_and_with_Run_on_start_up_the_booth_starts_by_itself()
    {
        Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", ProgramServices.PictureFolder(SKColors.Teal));
        var (op, folder) = (Operator.Offline(), ProgramServices.NewFolder());
        var before = await op.StartWithOwnSignInAsync(folder, LicenseFeatureKeys.Webcam);
        await op.NewEventAsync(before, "Launch party");
        // The store lists the event edited last first.
        var last = await op.NewEventAsync(before, "After party");
        await Operator.OpenWebcamAsync(before);
        await before.GetRequiredService<ISettingsService>().SaveSettingAsync("RunOnStartup", true);
        // The save is forced so that the run-on-start-up value is in the shared folder when the
        // second start reads it.
        await before.GetRequiredService<ISettingsService>().ForceSaveAsync();

        var sp = await op.StartWithOwnSignInAsync(folder, LicenseFeatureKeys.Webcam);

        var events = sp.GetRequiredService<EventManagementService>();
        var capture = sp.GetRequiredService<GalriVio.Client.CaptureLibrary.Interfaces.ICaptureService>();
        // If this times out, the message reports the current event, the stored run-on-start-up
        // value and whether a camera is selected.
        await Operator.Until(() => Application.Current!.Windows[0].Page is KioskPage, 30,
            $"the booth to start (current event {events.CurrentEvent?.LocalId}, run on start up {sp.GetRequiredService<ISettingsService>().GetValue<bool>("RunOnStartup")}, camera {capture.SelectedCamera != null})");
        Assert.Equal(last.LocalId, sp.GetRequiredService<EventManagementService>().CurrentEvent?.LocalId);
    }

    [Fact]
    public async Task A_glambot_event_does_not_start_without_the_glambot_plan_feature()
    {
        var sp = await Operator.Offline().StartBoothAsync(LicenseFeatureKeys.Webcam);
        // Glambot is saved as the booth mode while the plan has only the webcam feature, so the
        // Glambot plan gate has to refuse the start.
        await sp.GetRequiredService<ISettingsService>().SaveSettingAsync("BoothMode", nameof(BoothMode.Glambot));
        var dialogs = sp.GetRequiredService<BlazorUserDialogService>();

        await Operator.StartRunModeAsync(sp, "RunAsPhotoBooth");

        await Operator.Until(() => dialogs.Active is not null);
        Assert.Equal(sp.GetRequiredService<GlambotPlanGate>().LockedTitle, dialogs.Active!.Title);
        Assert.IsType<SettingsShell>(Application.Current!.Windows[0].Page);
        // Cancel: the dialogs are shown one at a time, so none is left open.
        await dialogs.ConfirmSecondaryAsync();
    }

    /// <summary>The booth's PIN panel opened for hidden mode: a mistyped PIN, then the right one, validates hidden mode
    /// and does not open the settings.</summary>
    [Fact]
    public async Task In_hidden_mode_the_right_PIN_after_a_mistyped_one_validates_hidden_mode()
    {
        var sp = await Operator.Offline().StartBoothAsync(LicenseFeatureKeys.Webcam);
        await Operator.StartRunModeAsync(sp, "RunAsPhotoBooth");
        // The PIN is saved only after the run mode has started, so 2468 is accepted only if the
        // panel checks against the current setting.
        await sp.GetRequiredService<ISettingsService>().SaveSettingAsync("PinCode", "2468");
        var overlay = (OverlayState)Application.Current!.Resources["OverlayState"];
        var validated = false;
        // The handler is held in a variable so the finally block can remove the same delegate.
        // Otherwise the overlay, taken from the application's resources, would keep calling it in
        // later tests.
        EventHandler onValidated = (_, _) => validated = true;
        overlay.PinCodeValidatedForHiddenMode += onValidated;
        try
        {
            // Both attempts run in one call on the UI thread, the mistyped 1357 first, so the
            // panel must still accept 2468 after a failed try.
            ProgramServices.OnUiThread(() =>
            {
                overlay.ShowPinCodePanelForHiddenMode();
                overlay.EnteredPinCode = "1357";
                overlay.ValidatePinCode();
                overlay.EnteredPinCode = "2468";
                overlay.ValidatePinCode();
                return 0;
            });

            Assert.True(validated, "the right PIN did not validate hidden mode");
            Assert.IsType<KioskPage>(Application.Current!.Windows[0].Page);
        }
        finally
        {
            overlay.PinCodeValidatedForHiddenMode -= onValidated;
        }
    }
}
