/*
 * Builds a resource manager for the print strings and registers it with the localization service
 * under the name "Print" as soon as the module loads.
 */
using System.Runtime.CompilerServices;
using System.Resources;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;

namespace GalriVio.Client.PrintLibrary.UI.MAUI.Localization;

/// <summary>
/// Registration marker for the print settings UI's `PrintResource.resx`.
/// </summary>
internal static class PrintResource
{
    internal static ResourceManager ResourceManager { get; } = new(typeof(PrintResource));

    /// <summary>
    /// Runs when the module loads, so no caller has to trigger the registration.
    /// </summary>
    [ModuleInitializer]
    internal static void Register()
    {
        LocalizationService.Register("Print", ResourceManager, false);
    }
}
