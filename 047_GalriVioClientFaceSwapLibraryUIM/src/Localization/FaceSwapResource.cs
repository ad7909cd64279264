/*
 * Creates the face swap resource manager and, through a module initializer, registers it under
 * "FaceSwap" before any other code in this module runs.
 */
using System.Resources;
using System.Runtime.CompilerServices;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;

namespace GalriVio.Client.FaceSwapLibrary.UI.MAUI.Localization;

internal static class FaceSwapResource
{
    internal static ResourceManager ResourceManager { get; } = new(typeof(FaceSwapResource));

    [ModuleInitializer]
    internal static void Register()
    {
        LocalizationService.Register("FaceSwap", ResourceManager);
    }
}
