using System.Resources;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;

namespace GalriVio.Client.AiEffectLibrary.UI.MAUI.Localization;

/// <summary>
/// Registers the "AiEffect" resource into <see cref="LocalizationService"/> at module load.
/// </summary>
internal static class AiEffectResource
{
    internal static ResourceManager ResourceManager { get; } = new(typeof(AiEffectResource));

    /// <summary>
    /// Runs when the module loads, so the "AiEffect" texts are registered before any lookup in this
    /// assembly.
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Register()
    {
        LocalizationService.Register("AiEffect", ResourceManager, false);
    }
}
