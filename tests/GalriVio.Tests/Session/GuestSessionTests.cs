using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Api;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;

namespace GalriVio.Tests.Session;

[Collection(ProgramServices.Collection)]
public class GuestSessionTests
{
    [Fact]
    public async Task A_gif_session_captured_with_the_webcam_completes_with_its_result_media()
    {
        var pictures = Directory.CreateDirectory(ProgramServices.NewFolder()).FullName;
        using (var frame = new SKBitmap(64, 48))
        using (var file = File.Create(Path.Combine(pictures, "frame.png")))
        {
            frame.Erase(SKColors.Teal);
            frame.Encode(file, SKEncodedImageFormat.Png, 100);
        }
        Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", pictures);
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var (events, templates, session) = (sp.GetRequiredService<EventManagementService>(), sp.GetRequiredService<TemplateService>(), sp.GetRequiredService<SessionManagerService>());
        var capture = sp.GetRequiredService<ICaptureService>();
        Assert.NotNull(await capture.OpenAsync(Assert.Single(await capture.EnumerateAllAsync())));
        // A GIF event, current; the program's event callbacks give it its templates and make it the session's event.
        var ev = events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Gif night" }, EventTypeSelection = new EventTypeSelection { Gif = true } }, "")!;
        events.SetCurrentEvent(ev.LocalId);
        var done = new TaskCompletionSource<SessionResultEntity>(TaskCreationOptions.RunContinuationsAsynchronously);
        session.SessionCompleted += (_, s) => done.TrySetResult(s);

        session.StartNewSession(SessionStartModeFormat.Gif);
        // Chosen on the template page by its event junction.
        session.SetTemplateByJuncId(Assert.Single(templates.TemplateEventJunctionRepository.GetAll()).LocalId);
        Assert.Equal(4, session.RequestedCaptureCount);
        while (session.CaptureResultToComplete != null) await session.CaptureAsync();
        session.AcceptCapture();

        var result = await done.Task.WaitAsync(TimeSpan.FromSeconds(60));
        Assert.Equal((SessionProcessStatus.Completed, SessionResultCode.Success), (result.ProcessStatus, result.ResultCode));
        Assert.True(session.IsSessionCompleted, "the capture flow would not see the session done");
        var media = Assert.Single(result.ResultMedias);
        Assert.True(File.Exists(sp.GetRequiredService<ImageProcessorLocalService>().GetByLocalId(media.LocalId).ResponseObject?.LocalPath));
    }
}
