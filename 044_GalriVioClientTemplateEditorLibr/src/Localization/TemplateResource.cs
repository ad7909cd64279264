/*
 * Registers this assembly's Template resource manager with the shared localization service as soon
 * as the module loads, before other code in it runs.
 */
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using System.Resources;

namespace GalriVio.Client.TemplateEditorLibrary.UI.MAUI.Localization
{
    internal static class TemplateResource
    {
        // Modül yüklenirken LocalizationService'e bu resource'un varlığını bildir.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            // ResourceManager is already initialised before this first read.
            LocalizationService.Register("Template", ResourceManager, overwrite: false);
        }

        internal static ResourceManager ResourceManager { get; }
            = new ResourceManager(typeof(TemplateResource));
    }
}
