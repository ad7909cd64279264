using Bunit;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Models;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;

namespace GalriVio.Tests.Capture;

/// <summary>The event's camera settings page (031) with the DSLR stand-in as the machine's one camera.</summary>
[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class CameraSettingsPageTests
{
    [Fact]
    public async Task Select_camera_lists_the_dslr_which_chosen_takes_a_test_shot()
    {
        var webcam = Environment.GetEnvironmentVariable("STUB_WEBCAM_FOLDER");
        Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", null);
        Environment.SetEnvironmentVariable("STUB_DSLR_FOLDER", ProgramServices.PictureFolder(SKColors.Crimson));
        try
        {
            var booth = Operator.Offline();
            var sp = await booth.StartAsync(ProgramServices.NewFolder());
            await booth.NewEventAsync(sp, "Portraits");
            using var web = ProgramServices.Web(sp);
            var page = web.Render<EventSettingsCamera>();

            await page.InvokeAsync(() => page.Find("[data-tour=camera-select]").Click());
            // The list is drawn again as the search goes on: read and clicked each in one turn of the renderer.
            page.WaitForAssertion(() => Assert.StartsWith("Picture folder DSLR", page.Find(".add-printer-modal .printer-modal-item .printer-modal-name").TextContent), TimeSpan.FromSeconds(20));
            await page.InvokeAsync(() => page.Find(".add-printer-modal .printer-modal-item").Click());
            page.WaitForAssertion(() => Assert.Equal("DSLR", sp.GetRequiredService<ICaptureService>().SelectedCamera?.Id?.DeviceType?.Value), TimeSpan.FromSeconds(20));
            page.WaitForElement(".camera-preview-actions button:not([disabled])", TimeSpan.FromSeconds(20));
            await page.InvokeAsync(() => page.Find(".camera-preview-actions button:not([disabled])").Click());
            // The shot is shown in the preview, and the test shot offers its retake.
            page.WaitForAssertion(() => Assert.Single(web.JSInterop.Invocations, i => i.Identifier == "CameraManager.showCapture"), TimeSpan.FromSeconds(30));
            page.WaitForElement(".camera-preview-actions .btn-outline");
            // A shot that was taken ends with no warning that no photo was produced.
            Assert.DoesNotContain(sp.GetRequiredService<ToastService>().Toasts, t => t.Type == ToastType.Warning);
        }
        finally
        {
            Environment.SetEnvironmentVariable("STUB_DSLR_FOLDER", null);
            Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", webcam);
        }
    }
}
