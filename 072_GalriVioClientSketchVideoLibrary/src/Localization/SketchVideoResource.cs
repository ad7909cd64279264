using System.Resources;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;

namespace GalriVio.Client.SketchVideoLibrary.UI.MAUI.Localization
{
    /// <summary>
    /// Client <c>SketchVideoResource:*</c> — "eskiz videosu" ozellik sekmesinin etiketleri (oturum ayarlari).
    /// Modul yuklenirken kendi kaynak kumesini <see cref="LocalizationService"/>'e kaydeder.
    /// </summary>
    internal static class SketchVideoResource
    {
        internal const string Set = "SketchVideo";

        internal static ResourceManager ResourceManager { get; } = new ResourceManager(typeof(SketchVideoResource));

        /// <summary>
        /// Runs when the assembly loads, so the "SketchVideo" set is registered before the settings
        /// tab reads its labels.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            LocalizationService.Register(Set, ResourceManager, false);
        }
    }
}
