using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;
using System.Resources;
using System.Runtime.CompilerServices;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Localization;

// https://learn.microsoft.com/visualstudio/msbuild/embed-resource?view=vs-2019#embed-resources-directly-into-the-libraryexecutable

/// <summary>
/// Holds the resource manager instance associated with this type, which is used when displaying resources.
/// It has to be a different class that other generated (internal) types since they can get changed.
/// </summary>
internal static class CaptureResource
{
    /// <summary>
    /// Runs when the module loads, so the "Capture" resources are registered before any type here
    /// is used.
    /// </summary>
    [ModuleInitializer]
    internal static void Register()
    {
        LocalizationService.Register("Capture", ResourceManager, false);
    }

    /// <summary>
    /// Lookup uses this type's full name as the resource base name.
    /// </summary>
    internal static ResourceManager ResourceManager { get; } = new(typeof(CaptureResource));
}
