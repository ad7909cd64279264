using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.CaptureLibrary.Core.Models.Dto;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;

namespace GalriVio.Tests.Capture;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class WebcamCaptureTests
{
    [Fact]
    public async Task A_photo_taken_with_the_selected_webcam_is_stored_in_the_media_library()
    {
        Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", ProgramServices.PictureFolder(SKColors.Orange));
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var capture = sp.GetRequiredService<ICaptureService>();

        // Assert.Single requires the enumeration to list exactly one camera.
        Assert.NotNull(await capture.OpenAsync(Assert.Single(await capture.EnumerateAllAsync())));
        var shot = capture.GenerateNewCaptureSession(new CaptureRequest(MediaType.Image));
        await capture.CaptureAsync(shot);

        Assert.Equal(CaptureResultCode.Success, shot.ResultCode);
        // The capture session holds only its media's local id, which the image processor's store
        // resolves to the file path checked on disk.
        var media = sp.GetRequiredService<ImageProcessorLocalService>().GetByLocalId(shot.ResultMediaLocalId).ResponseObject!;
        Assert.True(File.Exists(media.LocalPath));
    }

    [Fact]
    public async Task The_webcam_preview_frames_are_readable_by_the_booth_page_and_by_no_other_site()
    {
        Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", ProgramServices.PictureFolder(SKColors.Orange));
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var capture = sp.GetRequiredService<ICaptureService>();
        Assert.NotNull(await capture.OpenAsync(Assert.Single(await capture.EnumerateAllAsync())));
        using var web = ProgramServices.Web(sp);
        var preview = sp.GetRequiredService<IScreenPreviewCamera>();
        preview.AttachJs(web.JSInterop.JSRuntime);
        await preview.StartAsync();

        using var http = new HttpClient();
        async Task<HttpResponseMessage> FrameFor(string origin)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, preview.MjpegStreamUrl);
            request.Headers.Add("Origin", origin);
            return await http.SendAsync(request);
        }

        // The booth's page (served here at http://127.0.0.1:5280) reads the frame and its sequence number.
        var page = await FrameFor("http://127.0.0.1:5280");
        // The request is repeated up to 100 times, 100 ms apart (about ten seconds), until the
        // stream answers OK.
        for (int i = 0; i < 100 && page.StatusCode != System.Net.HttpStatusCode.OK; i++)
        {
            await Task.Delay(100);
            page = await FrameFor("http://127.0.0.1:5280");
        }
        Assert.Equal(System.Net.HttpStatusCode.OK, page.StatusCode);
        // The origin must be echoed exactly once, and X-Frame-Seq exposed so the page can read the
        // frame's sequence number.
        Assert.Equal("http://127.0.0.1:5280", Assert.Single(page.Headers.GetValues("Access-Control-Allow-Origin")));
        Assert.Contains("X-Frame-Seq", page.Headers.GetValues("Access-Control-Expose-Headers"));

        // Another site open in the browser is not allowed to read it.
        var other = await FrameFor("https://example.com");
        // For the other site only the missing header is checked; its status code is left
        // unchecked.
        Assert.False(other.Headers.Contains("Access-Control-Allow-Origin"));
    }
}
