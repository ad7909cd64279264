/*
 * Takes one GoPro photo from start to finish. A 64 by 48 JPEG is written into a camera folder, and
 * a GoProStandIn server serves that folder. Two process-wide environment variables point the app
 * at the server and the folder, and a paired device record is saved before the capture service
 * lists, opens and fires the camera. The test passes when the shutter has added its file to the
 * folder and the media library holds an image of the seed frame's size. The finally block resets
 * both variables so later tests in the collection start from the usual setting.
 */
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.CaptureLibrary.Core.Models.Dto;
using GalriVio.Client.CaptureLibrary.GoProLibrary.Services.Wifi;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CaptureLibrary.Repositories;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GoPro;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;

namespace GalriVio.Tests.Capture;

[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class GoProCaptureTests
{
    [Fact]
    public async Task A_gopro_paired_before_connects_on_its_wifi_and_its_shot_lands_in_the_media_library()
    {
        // The folder starts with one seed picture, view.jpg, and the shutter's
        // DCIM/100GOPRO/GOPR0001.JPG is expected to appear beside it.
        var camera = Directory.CreateDirectory(ProgramServices.NewFolder()).FullName;
        using (var frame = new SKBitmap(64, 48))
        using (var file = File.Create(Path.Combine(camera, "view.jpg")))
        {
            frame.Erase(SKColors.SeaGreen);
            frame.Encode(file, SKEncodedImageFormat.Jpeg, 90);
        }
        await using var goPro = GoProStandIn.Create("http://127.0.0.1:0", camera);
        await goPro.StartAsync();
        // Both settings are made after the server has started, because its address is read from
        // Urls, and before the services are built below.
        Environment.SetEnvironmentVariable("GALRIVIO_GOPRO_ADDRESS", goPro.Urls.First());
        Environment.SetEnvironmentVariable(GoProStandIn.FolderSetting, camera);
        try
        {
            var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
            // Saved as the GoPro provider saves a camera it has paired with, on the network the machine is on.
            sp.GetRequiredService<GoProDeviceRepository>().InsertNotDuplicate(new GoProDeviceModel
            {
                DeviceId = "gopro-1", DeviceName = "GoPro", WifiSsid = GoProWifiConnector.GetCurrentSsid()!, IsBleConnected = true, IsWifiConnected = true,
            });
            var capture = sp.GetRequiredService<ICaptureService>();

            // The predicate lets other cameras be listed as well, but exactly one of the listed
            // cameras must be a GoPro.
            var listed = Assert.Single(await capture.EnumerateAllAsync(), c => c.DeviceType?.Value == CameraType.GoPro.Value);
            Assert.NotNull(await capture.OpenAsync(listed));
            var shot = capture.GenerateNewCaptureSession(new CaptureRequest(MediaType.Image));
            await capture.CaptureAsync(shot);

            Assert.Equal(CaptureResultCode.Success, shot.ResultCode);
            Assert.True(File.Exists(Path.Combine(camera, "DCIM", "100GOPRO", "GOPR0001.JPG")), "the shutter took no picture");
            var media = sp.GetRequiredService<ImageProcessorLocalService>().GetByLocalId(shot.ResultMediaLocalId).ResponseObject!;
            using var stored = SKBitmap.Decode(media.LocalPath);
            // A 64 by 48 result matches the seed frame, which ties the stored media to the picture
            // the camera served.
            Assert.Equal((64, 48), (stored.Width, stored.Height));
        }
        finally
        {
            Environment.SetEnvironmentVariable(GoProStandIn.FolderSetting, null);
            // The address is put back to LoopbackSettings.GoProAbsent rather than cleared to null.
            Environment.SetEnvironmentVariable("GALRIVIO_GOPRO_ADDRESS", LoopbackSettings.GoProAbsent);
        }
    }
}
