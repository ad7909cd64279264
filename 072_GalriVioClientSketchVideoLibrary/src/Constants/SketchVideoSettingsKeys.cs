namespace GalriVio.Client.SketchVideoLibrary.UI.MAUI.Constants
{
    /// <summary>
    /// Eskiz videosu ozelligini acip kapatan ayar anahtarlari ve varsayilanlari.
    /// </summary>
    public static class SketchVideoSettingsKeys
    {
        public const string ShareVideo = "sketchvideo.share";
        public const string PlayFullscreen = "sketchvideo.playFullscreen";

        /// <summary>
        /// Sharing the sketch video is off until enabled. Fullscreen playback is on by default.
        /// </summary>
        public const bool ShareVideoDefault = false;
        public const bool PlayFullscreenDefault = true;
    }
}
