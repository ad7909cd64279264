/*
 * Takes one photo with the only camera listed, a webcam that reads its frames from an orange
 * picture folder, and checks that the stored media file exists.
 */
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.CaptureLibrary.Core.Models.Dto;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Services;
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
        // The folder is set before the services are built so that the webcam created by them reads
        // from it.
        Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", ProgramServices.PictureFolder(SKColors.Orange));
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var capture = sp.GetRequiredService<ICaptureService>();

        // The enumeration must yield exactly one camera, and opening that camera must return a
        // result.
        Assert.NotNull(await capture.OpenAsync(Assert.Single(await capture.EnumerateAllAsync())));
        var shot = capture.GenerateNewCaptureSession(new CaptureRequest(MediaType.Image));
        await capture.CaptureAsync(shot);

        Assert.Equal(CaptureResultCode.Success, shot.ResultCode);
        var media = sp.GetRequiredService<ImageProcessorLocalService>().GetByLocalId(shot.ResultMediaLocalId).ResponseObject!;
        Assert.True(File.Exists(media.LocalPath));
    }
}
