/*
 * Exposes the payment string resources and, through a module initializer that runs when the
 * assembly loads, registers them with LocalizationService under the name Payment.
 */
using System.Resources;
using System.Runtime.CompilerServices;
using GalriVio.Client.LocalizationLibrary.UI.MAUI.Services;

namespace GalriVio.Client.PaymentLibrary.UI.MAUI.Localization;

/// <summary>
/// Registers PaymentResource with LocalizationService on module load.
/// </summary>
internal static class PaymentResource
{
    internal static ResourceManager ResourceManager { get; } = new(typeof(PaymentResource));

    [ModuleInitializer]
    internal static void Register()
        => LocalizationService.Register("Payment", ResourceManager);
}
