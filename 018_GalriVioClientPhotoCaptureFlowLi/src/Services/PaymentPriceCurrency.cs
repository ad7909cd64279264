/*
 * Resolves the currency symbol for template prices on every read by looking up the PaymentCurrency
 * setting in the CurrencyData list. A blank code, an unknown code, an empty symbol or any
 * exception gives null instead of a symbol.
 */
using GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Interfaces;
using System.Linq;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;

/// <summary>
/// Fiyat tutarlarının para birimi sembolünü ödeme ayarlarındaki para birimi kodundan okur.
/// </summary>
public class PaymentPriceCurrency : ITemplatePriceCurrency
{
    private readonly ISettingsService _settingsService;

    public PaymentPriceCurrency(ISettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    public string? CurrencySymbol
    {
        get
        {
            try
            {
                var code = _settingsService.GetValue<string>("PaymentCurrency");
                if (string.IsNullOrWhiteSpace(code))
                {
                    return null;
                }
                // The code comparison is exact and case-sensitive, so "usd" would not match a
                // "USD" entry.
                var currency = CurrencyData.GetCurrencies().FirstOrDefault(c => c.Code == code);
                return string.IsNullOrEmpty(currency?.Symbol) ? null : currency.Symbol;
            }
            catch
            {
                return null;
            }
        }
    }
}
