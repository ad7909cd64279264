/*
 * Runs a whole photo session on the program's services with only the DSLR stub camera, whose
 * pictures come from a folder of crimson images named by STUB_DSLR_FOLDER. The test creates a
 * classic-photo event and makes it current in the event, template and session services. It then
 * starts a photo session on the first template junction, captures until no shot is left, and
 * accepts. It expects a completed, successful session whose media files exist, with each shot
 * crimson at its centre.
 */
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Api;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;

namespace GalriVio.Tests.Capture;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class DslrCaptureTests
{
    [Fact]
    public async Task A_photo_session_captured_with_the_dslr_completes_with_its_picture()
    {
        var pictures = ProgramServices.PictureFolder(SKColors.Crimson);
        // The DSLR is the only camera, so the event's own camera choice opens none over it.
        var webcam = Environment.GetEnvironmentVariable("STUB_WEBCAM_FOLDER");
        // The previous webcam value is kept so the finally block can restore it, since environment
        // variables are shared by the whole process.
        Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", null);
        Environment.SetEnvironmentVariable("STUB_DSLR_FOLDER", pictures);
        try
        {
            var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
            var (events, templates, session) = (sp.GetRequiredService<EventManagementService>(), sp.GetRequiredService<TemplateService>(), sp.GetRequiredService<SessionManagerService>());
            var capture = sp.GetRequiredService<ICaptureService>();
            // Assert.Single picks the DSLR by its device-type value and also fails unless there is
            // exactly one.
            var dslr = Assert.Single(await capture.EnumerateAllAsync(), c => c.DeviceType?.Value == CameraType.DSLR.Value);
            Assert.NotNull(await capture.OpenAsync(dslr));
            // The user preferences' first load is not synchronised, and the event's own handlers (the camera
            // choice, the GoPro check) read them at once with the session start: loaded once here before them.
            sp.GetRequiredService<IUserPreferenceRepository>().Get("CameraSelected");
            var ev = events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Portraits" }, EventTypeSelection = new EventTypeSelection { ClassicPhoto = true } }, "")!;
            // One EntityDbInfo names the event to the template and session services, so all three
            // work on the same event.
            var info = new EntityDbInfo(ev.LocalId, ev.CloudId, ev.GeneratedTime);
            // The event is expected to get at least one template junction here; First() below
            // would throw otherwise.
            templates.InitializeNewEvent(info, ev.EventTypeSelection, ev.OutputOrientation);
            events.SetCurrentEvent(ev.LocalId);
            templates.SetCurrentEvent(info);
            session.SetCurrentEvent(info);
            // RunContinuationsAsynchronously keeps the awaiting test code off the thread that
            // raises SessionCompleted.
            var done = new TaskCompletionSource<SessionResultEntity>(TaskCreationOptions.RunContinuationsAsynchronously);
            session.SessionCompleted += (_, s) => done.TrySetResult(s);

            session.StartNewSession(SessionStartModeFormat.Photo);
            session.SetTemplateByJuncId(templates.TemplateEventJunctionRepository.GetAll().First().LocalId);
            var shots = new List<GalriVio.Client.CaptureLibrary.Models.Entities.CaptureResultEntity>();
            // The pattern match takes the pending shot before CaptureAsync, so the list records
            // that shot; the loop ends when the session reports none left.
            while (session.CaptureResultToComplete is { } shot)
            {
                await session.CaptureAsync();
                shots.Add(shot);
            }
            session.AcceptCapture();

            // A 60-second bound, so a session that never completes fails instead of hanging.
            var result = await done.Task.WaitAsync(TimeSpan.FromSeconds(60));
            Assert.Equal((SessionProcessStatus.Completed, SessionResultCode.Success), (result.ProcessStatus, result.ResultCode));
            var images = sp.GetRequiredService<ImageProcessorLocalService>();
            Assert.NotEmpty(result.ResultMedias);
            // Every result media must resolve through ImageProcessorLocalService to a file that
            // exists.
            Assert.All(result.ResultMedias, m => Assert.True(File.Exists(images.GetByLocalId(m.LocalId).ResponseObject?.LocalPath)));
            // Each shot is the camera's picture, handed over by the camera's transfer.
            Assert.NotEmpty(shots);
            foreach (var shot in shots)
            {
                using var taken = SKBitmap.Decode(images.GetByLocalId(shot.ResultMediaLocalId).ResponseObject!.LocalPath);
                var centre = taken.GetPixel(taken.Width / 2, taken.Height / 2);
                // Each channel may differ from crimson by at most 7; the failure message prints
                // the colour found.
                Assert.True(Math.Abs(centre.Red - SKColors.Crimson.Red) < 8 && Math.Abs(centre.Green - SKColors.Crimson.Green) < 8 && Math.Abs(centre.Blue - SKColors.Crimson.Blue) < 8, $"the shot is {centre}");
            }
        }
        finally
        {
            // Runs even when an assertion fails, so later tests in the process see the variables
            // as they were.
            Environment.SetEnvironmentVariable("STUB_DSLR_FOLDER", null);
            Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", webcam);
        }
    }
}
