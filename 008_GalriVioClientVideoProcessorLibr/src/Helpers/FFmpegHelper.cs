/*
 * Builds the ffmpeg and ffprobe paths inside an Ffmpeg folder under the application base
 * directory, checks that both files exist, and puts that folder at the front of the process PATH.
 */
using GalriVio.Client.FileManagementLibrary.Helpers;
using System.IO;

namespace GalriVio.Client.VideoProcessorLibrary.Helpers;

public static class FFmpegHelper
{
    public static string ExtractedDirectory =>
        Path.Combine(AppContext.BaseDirectory, "Ffmpeg");

    public static string FFmpegPath =>
        Path.Combine(ExtractedDirectory, "ffmpeg.exe");

    public static string FFprobePath =>
        Path.Combine(ExtractedDirectory, "ffprobe.exe");

    public static void EnsureExists()
    {
        if (!FileHelper.Exists(FFmpegPath))
            throw new FileNotFoundException("ffmpeg.exe not found", FFmpegPath);

        if (!FileHelper.Exists(FFprobePath))
            throw new FileNotFoundException("ffprobe.exe not found", FFprobePath);
    }

    public static void ExtractAndRegister()
    {
        var currentPath =
            Environment.GetEnvironmentVariable("PATH") ?? "";

        // This is a plain substring test, so calling it again does not add the folder twice. The
        // new PATH applies only to this process's environment.
        if (!currentPath.Contains(ExtractedDirectory))
        {
            Environment.SetEnvironmentVariable(
                "PATH",
                ExtractedDirectory + ";" + currentPath);
        }
    }
}
