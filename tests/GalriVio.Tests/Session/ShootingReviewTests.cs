/*
 * Drives the guest's shooting page with a webcam that reads its frame from a picture folder. The
 * first shot appears in the review overlay. The folder's picture is then replaced by a gold one,
 * Retake must show a different photo, and Use must complete the session with that second shot as
 * its only result medium. The folder variable is set before the program starts, and the session's
 * template is set before the page renders.
 */
using Bunit;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Blazor.Pages;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;

namespace GalriVio.Tests.Session;

/// <summary>The guest's shooting page (018) at the review of a photo session, the webcam stand-in as the camera.</summary>
[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class ShootingReviewTests
{
    [Fact]
    public async Task Retake_at_the_review_takes_a_new_shot_and_continue_makes_it_the_sessions_result()
    {
        var lens = ProgramServices.PictureFolder(SKColors.Teal);
        Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", lens);
        var booth = Operator.Offline();
        var sp = await booth.StartAsync(ProgramServices.NewFolder());
        await Operator.OpenWebcamAsync(sp);
        await booth.NewEventAsync(sp, "Guests");
        var (templates, session) = (sp.GetRequiredService<TemplateService>(), sp.GetRequiredService<SessionManagerService>());
        // The event's templates load after the event is created, so the test waits for them before
        // setting the single junction as the session's template.
        await Operator.Until(() => templates.PhotoCaptureTemplatesOfCurrentEvent.Count > 0, 20, "the event's templates");
        var done = new TaskCompletionSource<SessionResultEntity>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The handler is attached before the session starts, so its completion cannot be missed.
        session.SessionCompleted += (_, s) => done.TrySetResult(s);
        session.StartNewSession(SessionStartModeFormat.Photo);
        session.SetTemplateByJuncId(Assert.Single(templates.TemplateEventJunctionRepository.GetAll()).LocalId);
        using var web = ProgramServices.Web(sp);
        var page = web.Render<ShootingPage>();

        string? first = null;
        // The first photo's src is kept, so the retake can be recognised by a changed source.
        page.WaitForAssertion(() => first = page.Find(".review-overlay .review-photo img").GetAttribute("src"), TimeSpan.FromSeconds(30));
        // The guest steps aside: the camera now sees gold.
        File.WriteAllBytes(Path.Combine(lens, "frame.png"), File.ReadAllBytes(Path.Combine(ProgramServices.PictureFolder(SKColors.Gold), "frame.png")));
        await page.InvokeAsync(() => page.Find(".review-actions .retake").Click());
        page.WaitForAssertion(() => Assert.NotEqual(first, page.Find(".review-overlay .review-photo img").GetAttribute("src")), TimeSpan.FromSeconds(30));
        await page.InvokeAsync(() => page.Find(".review-actions .use").Click());

        var result = await done.Task.WaitAsync(TimeSpan.FromSeconds(60));
        Assert.Equal((SessionProcessStatus.Completed, SessionResultCode.Success), (result.ProcessStatus, result.ResultCode));
        // The single result medium is looked up by its local id and decoded from its file.
        using var image = SKBitmap.Decode(sp.GetRequiredService<ImageProcessorLocalService>().GetByLocalId(Assert.Single(result.ResultMedias).LocalId).ResponseObject!.LocalPath);
        // The centre pixel is sampled, and its summed RGB distance from gold must stay under 30.
        // For example, 5 + 10 + 10 = 25 passes, which allows small shifts from encoding.
        var middle = image.GetPixel(image.Width / 2, image.Height / 2);
        Assert.True(Math.Abs(middle.Red - SKColors.Gold.Red) + Math.Abs(middle.Green - SKColors.Gold.Green) + Math.Abs(middle.Blue - SKColors.Gold.Blue) < 30, $"the result shows {middle}, not the second shot");
    }
}
