using System.Resources;
using System.Runtime.CompilerServices;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;

namespace GalriVio.Client.VideoToAiVideoLibrary.UI.MAUI.Localization
{
    internal static class VideoToAiVideoResource
    {
        [ModuleInitializer]
        internal static void Register()
        {
            LocalizationService.Register("VideoToAiVideo", ResourceManager, false);
        }

        internal static ResourceManager ResourceManager { get; } = new ResourceManager(typeof(VideoToAiVideoResource));
    }
}
