/*
 * Renders GoProDiagnosticDialog and drives it through the IGoProDiagnosticDialog handle that the
 * GoPro capture uses. The test shows the dialog, answers three waits with the three buttons,
 * reports a failed attempt, and then disposes the handle to close the dialog.
 */
using Bunit;
using GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Blazor.Components;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Enums;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Tests.Capture;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class GoProDiagnosticDialogTests
{
    /// <summary>The recovery dialog the GoPro capture opens when a photo cannot be downloaded: its buttons answer the
    /// capture's wait (retry, reconnect, skip), the attempts it reports show, and it closes with the capture's handle.</summary>
    [Fact]
    public async Task The_GoPro_recovery_dialog_s_buttons_answer_the_capture_s_wait()
    {
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        using var web = ProgramServices.Web(sp);
        var dialog = web.Render<GoProDiagnosticDialog>();
        // The rendered component shows nothing until a handle is opened with Show.
        Assert.Empty(dialog.FindAll(".gopro-dialog"));

        var handle = sp.GetRequiredService<IGoProDiagnosticDialog>().Show(new GoProDiagnosticContext { Reason = "no media", InitialAttempts = 3 });
        // InitialAttempts from the context appears in the status text.
        dialog.WaitForAssertion(() => Assert.Contains("3", dialog.Find(".gopro-dialog-status").TextContent));
        foreach (var (button, action) in new[] { (".gopro-retry", GoProDiagnosticAction.Retry), (".gopro-reconnect", GoProDiagnosticAction.ForceReconnect), (".gopro-skip", GoProDiagnosticAction.Skip) })
        {
            // Each turn takes a fresh wait before its click, so each button is matched to its own
            // answer.
            var wait = handle.WaitForUserActionAsync(CancellationToken.None);
            await dialog.InvokeAsync(() => dialog.Find(button).Click());
            // The ten-second limit makes a missing answer fail the test instead of hanging it.
            Assert.Equal(action, await wait.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        handle.ReportAttempt(4, false, "timeout", 1200);
        // A failed attempt is listed under the failed class as number, reason and milliseconds, so
        // ReportAttempt(4, false, "timeout", 1200) reads "#4 timeout (1200 ms)".
        dialog.WaitForAssertion(() => Assert.Equal("#4 timeout (1200 ms)", dialog.Find(".gopro-dialog-attempts li.failed").TextContent));
        await handle.DisposeAsync();
        // Disposing the handle removes the dialog from the page.
        dialog.WaitForAssertion(() => Assert.Empty(dialog.FindAll(".gopro-dialog")));
    }
}
