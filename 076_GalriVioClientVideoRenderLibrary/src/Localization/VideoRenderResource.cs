using System.Resources;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;

namespace GalriVio.Client.VideoRenderLibrary.UI.MAUI.Localization;

/// <summary>
/// Module initializer that registers the VideoRender library's
/// resources with <see cref="LocalizationService"/> at app boot.
/// </summary>
internal static class VideoRenderResource
{
    /// <summary>
    /// Runs once when this assembly is first touched, so the "VideoRender" strings are registered
    /// before any of its types are used.
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Register()
    {
        LocalizationService.Register("VideoRender", ResourceManager, overwrite: false);
    }

    internal static ResourceManager ResourceManager
    {
        get;
    } = new ResourceManager(typeof(VideoRenderResource));
}
