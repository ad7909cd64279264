using System.Diagnostics;
using System.Globalization;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Models.Api;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;

namespace GalriVio.Tests.Session;

/// <summary>Guest sessions from the mode button to their result, with the webcam stand-in showing one teal
/// picture; clips are rendered by ffmpeg (Debian's, linked beside the tests by the build).</summary>
[Collection(ProgramServices.Collection), ProgramServices.StopsBooths]
public class GuestSessionTests
{
    private static readonly SKColor Teal = SKColors.Teal;

    [Fact]
    public async Task A_photo_session_draws_the_captured_picture_into_its_template()
    {
        var (sp, result) = await RunSession(new EventTypeSelection { ClassicPhoto = true }, SessionStartModeFormat.Photo);

        var media = Assert.Single(result.ResultMedias);
        Assert.Equal(MediaType.Image, media.MediaType);
        AssertShowsCapture(ImagePath(sp, media.LocalId));
    }

    /// <summary>GIF: the four stills looped three times over the VideoDuration setting (5 s unset), besides the
    /// still; boomerang: three forward-and-back cycles of 1.5 s; video: the recording, which lasts the capture's
    /// 5 s and the half second the camera keeps recording. The media server serves the clip's cover picture.</summary>
    [Theory]
    [InlineData(SessionStartModeFormat.Gif, 15.0, 15.3)]
    [InlineData(SessionStartModeFormat.Boomerang, 4.5, 4.8)]
    [InlineData(SessionStartModeFormat.Video, 5.4, 6.2)]
    public async Task A_clip_session_renders_the_captures_into_a_clip_of_the_expected_length(SessionStartModeFormat mode, double min, double max)
    {
        var selection = mode == SessionStartModeFormat.Gif ? new EventTypeSelection { Gif = true } : new EventTypeSelection { Video = true };
        var (sp, result) = await RunSession(selection, mode);

        var clip = Assert.Single(result.ResultMedias, m => m.MediaType == MediaType.Video);
        string path = sp.GetRequiredService<IVideoProcessorService>().Repository.GetById(clip.LocalId).LocalPath;
        double seconds = double.Parse(Run("ffprobe", "-v", "error", "-show_entries", "format=duration", "-of", "csv=p=0", path), CultureInfo.InvariantCulture);
        Assert.InRange(seconds, min, max);
        string frame = Path.Combine(Directory.CreateDirectory(ProgramServices.NewFolder()).FullName, "middle.png");
        Run("ffmpeg", "-v", "error", "-ss", (seconds / 2).ToString(CultureInfo.InvariantCulture), "-i", path, "-frames:v", "1", frame);
        AssertShowsCapture(frame);
        string cover = Path.Combine(Path.GetDirectoryName(frame)!, "cover.jpg");
        using (var http = new HttpClient())
            File.WriteAllBytes(cover, await http.GetByteArrayAsync(sp.GetRequiredService<BlazorMediaHelperService>().GetVideoCoverSrcFullSize(clip.LocalId)));
        AssertShowsCapture(cover);
        foreach (var still in result.ResultMedias.Where(m => m.MediaType == MediaType.Image))
            AssertShowsCapture(ImagePath(sp, still.LocalId));
        Assert.Equal(mode == SessionStartModeFormat.Gif ? 2 : 1, result.ResultMedias.Count);
    }

    /// <summary>A clip keyed on its green screen keeps the green transparent and the rest opaque.</summary>
    [Fact]
    public void A_chroma_keyed_clip_keeps_the_keyed_colour_transparent()
    {
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        string folder = Directory.CreateDirectory(ProgramServices.NewFolder()).FullName;
        string clip = Path.Combine(folder, "green.mp4");
        Run("ffmpeg", "-v", "error", "-f", "lavfi", "-i", "color=c=0x00FF00:s=64x64:d=1,drawbox=x=16:y=16:w=32:h=32:color=red:t=fill", "-pix_fmt", "yuv420p", clip);

        var keyed = sp.GetRequiredService<IVideoProcessorService>().ApplyChromaKey(clip);

        Assert.True(keyed.Success, keyed.Message);
        string frame = Path.Combine(folder, "keyed.png");
        Run("ffmpeg", "-v", "error", "-i", keyed.FilePath!, "-frames:v", "1", frame);
        using var image = SKBitmap.Decode(frame);
        Assert.Equal(0, image.GetPixel(2, 2).Alpha);
        Assert.Equal(255, image.GetPixel(32, 32).Alpha);
    }

    /// <summary>An event of the given modes made current as the program's event callbacks do, and one session in
    /// the mode, every capture taken with the webcam.</summary>
    internal static async Task<(IServiceProvider, SessionResultEntity)> RunSession(EventTypeSelection modes, SessionStartModeFormat mode)
    {
        Environment.SetEnvironmentVariable("STUB_WEBCAM_FOLDER", ProgramServices.PictureFolder(Teal));
        var sp = ProgramServices.Build(ProgramServices.NewFolder(), "user-" + Guid.NewGuid().ToString("N"));
        var events = sp.GetRequiredService<EventManagementService>();
        await Operator.OpenWebcamAsync(sp);
        var ev = events.CreateNewEvent(new CreateNewEventInput { EventInformation = new EventInfo { EventName = "Guests" }, EventTypeSelection = modes }, "")!;
        // The program's event callbacks give it its templates and make it the session's event.
        events.SetCurrentEvent(ev.LocalId);
        return (sp, await Operator.RunSessionAsync(sp, mode));
    }

    private static string ImagePath(IServiceProvider sp, int localId) =>
        sp.GetRequiredService<ImageProcessorLocalService>().GetByLocalId(localId).ResponseObject!.LocalPath;

    /// <summary>The template's one capture layer fills the output: its middle is the webcam's picture (a bare
    /// template is white there).</summary>
    private static void AssertShowsCapture(string imagePath)
    {
        using var image = SKBitmap.Decode(imagePath);
        Assert.NotNull(image);
        var middle = image.GetPixel(image.Width / 2, image.Height / 2);
        Assert.True(Math.Abs(middle.Red - Teal.Red) + Math.Abs(middle.Green - Teal.Green) + Math.Abs(middle.Blue - Teal.Blue) < 30,
            $"{imagePath}: the middle is {middle}, not the captured {Teal}");
    }

    private static string Run(string program, params string[] arguments)
    {
        var start = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var argument in arguments) start.ArgumentList.Add(argument);
        using var process = Process.Start(start)!;
        string output = process.StandardOutput.ReadToEnd();
        string errors = process.StandardError.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, $"{program} failed: {errors}");
        return output.Trim();
    }
}
