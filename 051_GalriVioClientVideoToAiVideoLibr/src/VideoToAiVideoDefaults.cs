/*
 * Fade duration, in seconds: a default value and its allowed minimum and maximum.
 */
namespace GalriVio.Client.VideoToAiVideoLibrary
{
    public static class VideoToAiVideoDefaults
    {
        public const double FadeDurationSeconds = 0.5;
        public const double MinFadeDurationSeconds = 0.1;
        public const double MaxFadeDurationSeconds = 2.0;
    }
}
