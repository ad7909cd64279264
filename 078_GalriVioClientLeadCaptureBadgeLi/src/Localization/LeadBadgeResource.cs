using System.Resources;
using System.Runtime.CompilerServices;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;

namespace GalriVio.Client.LeadCaptureBadgeLibrary.UI.MAUI.Localization;

/// <summary>
/// Badge kutuphanesi UI metinlerinin kaynak kumesi; modul yuklenirken yerellestirme servisine kaydedilir.
/// </summary>
internal static class LeadBadgeResource
{
    public const string SetName = "LeadBadge";

    /// <summary>
    /// Runs when the module loads, before any code in it calls L10n.Text with SetName. Reading
    /// ResourceManager first runs the class's static initializer, so it is not null here.
    /// </summary>
    [ModuleInitializer]
    internal static void Register() => LocalizationService.Register(SetName, ResourceManager, false);

    internal static ResourceManager ResourceManager { get; } = new ResourceManager(typeof(LeadBadgeResource));
}
