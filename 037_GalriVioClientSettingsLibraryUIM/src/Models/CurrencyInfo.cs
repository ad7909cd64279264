/*
 * Builds a lookup of display and charging details for each SupportedCurrency value, plus a sorted
 * list of all of them. GetCurrencyInfo switches on the enum and returns a newly built CurrencyInfo
 * that holds a symbol, a whole-unit flag and a minimum amount taken from that currency's arm. Code
 * and Name are not stored: they are worked out from Currency each time they are read.
 * GetAllCurrencies runs every enum value through GetCurrencyInfo and sorts the results by Name. An
 * enum value with no arm makes both methods throw, so each new enum member needs an arm here.
 */
using GalriVio.Client.SettingsLibrary.UI.MAUI.Enums;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Extensions;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Models;

/// <summary>
/// Holds one currency's details as settable properties, and every call to the static methods builds
/// fresh instances. A caller that changes a returned object changes only its own copy, and the next
/// lookup returns the table's values again.
/// </summary>
public class CurrencyInfo
{
    /// <summary>
    /// Code and Name follow this value. Symbol, IsZeroDecimal and MinimumAmount are set only once,
    /// from the arm that built the object. If Currency is reassigned later, Code and Name change to
    /// the new currency, but the other three keep the old currency's values.
    /// </summary>
    public SupportedCurrency Currency { get; set; }
    /// <summary>
    /// Computed on every read from the enum member's name, so SupportedCurrency.USD gives "USD".
    /// Nothing is stored, so the value can never drift from Currency.
    /// </summary>
    public string Code => Currency.ToString();
    /// <summary>
    /// Computed on every read through the GetDescription extension on the enum value.
    /// GetAllCurrencies uses it as the sort key, so what that extension returns sets the order of
    /// the list.
    /// </summary>
    public string Name => Currency.GetDescription();
    /// <summary>
    /// Symbols repeat across currencies, so a symbol alone does not identify one. "$" is used by
    /// USD, CAD, AUD, MXN and many more, "¥" by both JPY and CNY, "kr" by SEK, NOK, DKK and ISK,
    /// and "£" by GBP, EGP, FKP, GIP and SHP. Some symbols are several characters long ("CHF",
    /// "NT$", "so'm") or are written in right-to-left scripts, as in the Middle East rows. Code
    /// should be shown beside the symbol wherever the two must be told apart.
    /// </summary>
    public string Symbol { get; set; }
    /// <summary>
    /// In this table it is true for the currencies that the payment provider charges in whole units
    /// (the zero-decimal list of StripeCurrencyHelper, such as JPY and KRW), and false for every other.
    /// </summary>
    public bool IsZeroDecimal { get; set; }
    /// <summary>
    /// Written as a decimal amount of the currency itself, for example 0.50 for USD and 50 for JPY.
    /// Every row flagged IsZeroDecimal has a whole number here (JPY 50, KRW 650, VND 12000, CLP
    /// 450), so it can be charged without a fractional part. Every minimum in the table is above
    /// zero; the smallest is KWD at 0.15 and the largest is LBP at 75000.
    /// </summary>
    public decimal MinimumAmount { get; set; }

    /// <summary>
    /// Returns a new CurrencyInfo on each call and never caches one. The precondition is that
    /// currency is a SupportedCurrency member with its own arm. Any other value, such as a number
    /// cast to the enum, reaches the discard arm and throws ArgumentOutOfRangeException. That
    /// exception carries the parameter name and the value that was passed, so the log shows which
    /// currency had no arm.
    /// </summary>
    public static CurrencyInfo GetCurrencyInfo(SupportedCurrency currency)
    {
        // Each arm matches exactly one enum constant, so the order of the arms and the region
        // comments that group them do not change the result. Because the discard arm catches
        // everything left over, the compiler does not warn when an enum member has no arm. A new
        // member therefore compiles but fails only at run time, here and in GetAllCurrencies. A
        // second arm for a constant already handled is rejected by the compiler, so the table
        // cannot hold two entries for one currency.
        return currency switch
        {
            // Tier 1 - Major & European
            SupportedCurrency.USD => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 0.50m },
            SupportedCurrency.EUR => new CurrencyInfo { Currency = currency, Symbol = "€", IsZeroDecimal = false, MinimumAmount = 0.50m },
            SupportedCurrency.GBP => new CurrencyInfo { Currency = currency, Symbol = "£", IsZeroDecimal = false, MinimumAmount = 0.30m },
            SupportedCurrency.JPY => new CurrencyInfo { Currency = currency, Symbol = "¥", IsZeroDecimal = true, MinimumAmount = 50m },
            SupportedCurrency.CAD => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 0.50m },
            SupportedCurrency.AUD => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 0.50m },
            SupportedCurrency.NZD => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 0.50m },
            SupportedCurrency.CHF => new CurrencyInfo { Currency = currency, Symbol = "CHF", IsZeroDecimal = false, MinimumAmount = 0.50m },
            SupportedCurrency.CNY => new CurrencyInfo { Currency = currency, Symbol = "¥", IsZeroDecimal = false, MinimumAmount = 0.50m },
            SupportedCurrency.SEK => new CurrencyInfo { Currency = currency, Symbol = "kr", IsZeroDecimal = false, MinimumAmount = 3.00m },
            SupportedCurrency.NOK => new CurrencyInfo { Currency = currency, Symbol = "kr", IsZeroDecimal = false, MinimumAmount = 3.00m },
            SupportedCurrency.DKK => new CurrencyInfo { Currency = currency, Symbol = "kr", IsZeroDecimal = false, MinimumAmount = 2.50m },
            SupportedCurrency.PLN => new CurrencyInfo { Currency = currency, Symbol = "zł", IsZeroDecimal = false, MinimumAmount = 2.00m },
            SupportedCurrency.CZK => new CurrencyInfo { Currency = currency, Symbol = "Kč", IsZeroDecimal = false, MinimumAmount = 15.00m },
            SupportedCurrency.HUF => new CurrencyInfo { Currency = currency, Symbol = "Ft", IsZeroDecimal = false, MinimumAmount = 175.00m },
            SupportedCurrency.RON => new CurrencyInfo { Currency = currency, Symbol = "lei", IsZeroDecimal = false, MinimumAmount = 2.00m },
            SupportedCurrency.BGN => new CurrencyInfo { Currency = currency, Symbol = "лв", IsZeroDecimal = false, MinimumAmount = 1.00m },
            SupportedCurrency.HRK => new CurrencyInfo { Currency = currency, Symbol = "kn", IsZeroDecimal = false, MinimumAmount = 0.50m },
            SupportedCurrency.RSD => new CurrencyInfo { Currency = currency, Symbol = "дин", IsZeroDecimal = false, MinimumAmount = 0.50m },
            SupportedCurrency.MKD => new CurrencyInfo { Currency = currency, Symbol = "ден", IsZeroDecimal = false, MinimumAmount = 0.50m },
            SupportedCurrency.ALL => new CurrencyInfo { Currency = currency, Symbol = "L", IsZeroDecimal = false, MinimumAmount = 0.50m },
            SupportedCurrency.BAM => new CurrencyInfo { Currency = currency, Symbol = "КМ", IsZeroDecimal = false, MinimumAmount = 0.50m },
            SupportedCurrency.ISK => new CurrencyInfo { Currency = currency, Symbol = "kr", IsZeroDecimal = false, MinimumAmount = 0.50m },

            // Tier 2 - Middle East & Africa
            SupportedCurrency.AED => new CurrencyInfo { Currency = currency, Symbol = "د.إ", IsZeroDecimal = false, MinimumAmount = 2.00m },
            SupportedCurrency.SAR => new CurrencyInfo { Currency = currency, Symbol = "ر.س", IsZeroDecimal = false, MinimumAmount = 2.00m },
            SupportedCurrency.QAR => new CurrencyInfo { Currency = currency, Symbol = "ر.ق", IsZeroDecimal = false, MinimumAmount = 2.00m },
            SupportedCurrency.KWD => new CurrencyInfo { Currency = currency, Symbol = "د.ك", IsZeroDecimal = false, MinimumAmount = 0.15m },
            SupportedCurrency.BHD => new CurrencyInfo { Currency = currency, Symbol = ".د.ب", IsZeroDecimal = false, MinimumAmount = 0.19m },
            SupportedCurrency.OMR => new CurrencyInfo { Currency = currency, Symbol = "ر.ع.", IsZeroDecimal = false, MinimumAmount = 0.19m },
            SupportedCurrency.JOD => new CurrencyInfo { Currency = currency, Symbol = "د.ا", IsZeroDecimal = false, MinimumAmount = 0.35m },
            SupportedCurrency.ILS => new CurrencyInfo { Currency = currency, Symbol = "₪", IsZeroDecimal = false, MinimumAmount = 1.80m },
            SupportedCurrency.EGP => new CurrencyInfo { Currency = currency, Symbol = "£", IsZeroDecimal = false, MinimumAmount = 15.00m },
            SupportedCurrency.MAD => new CurrencyInfo { Currency = currency, Symbol = "د.م.", IsZeroDecimal = false, MinimumAmount = 5.00m },
            SupportedCurrency.TND => new CurrencyInfo { Currency = currency, Symbol = "د.ت", IsZeroDecimal = false, MinimumAmount = 1.50m },
            SupportedCurrency.DZD => new CurrencyInfo { Currency = currency, Symbol = "د.ج", IsZeroDecimal = false, MinimumAmount = 67.00m },
            SupportedCurrency.ZAR => new CurrencyInfo { Currency = currency, Symbol = "R", IsZeroDecimal = false, MinimumAmount = 7.00m },
            SupportedCurrency.NGN => new CurrencyInfo { Currency = currency, Symbol = "₦", IsZeroDecimal = false, MinimumAmount = 200.00m },
            SupportedCurrency.KES => new CurrencyInfo { Currency = currency, Symbol = "Sh", IsZeroDecimal = false, MinimumAmount = 50.00m },
            SupportedCurrency.UGX => new CurrencyInfo { Currency = currency, Symbol = "Sh", IsZeroDecimal = true, MinimumAmount = 1800.00m },
            SupportedCurrency.TZS => new CurrencyInfo { Currency = currency, Symbol = "Sh", IsZeroDecimal = false, MinimumAmount = 1150.00m },
            SupportedCurrency.ETB => new CurrencyInfo { Currency = currency, Symbol = "Br", IsZeroDecimal = false, MinimumAmount = 27.00m },
            SupportedCurrency.GHS => new CurrencyInfo { Currency = currency, Symbol = "₵", IsZeroDecimal = false, MinimumAmount = 2.80m },
            SupportedCurrency.MWK => new CurrencyInfo { Currency = currency, Symbol = "MK", IsZeroDecimal = false, MinimumAmount = 500.00m },
            SupportedCurrency.ZMW => new CurrencyInfo { Currency = currency, Symbol = "ZK", IsZeroDecimal = false, MinimumAmount = 8.00m },
            SupportedCurrency.BWP => new CurrencyInfo { Currency = currency, Symbol = "P", IsZeroDecimal = false, MinimumAmount = 6.50m },
            SupportedCurrency.SZL => new CurrencyInfo { Currency = currency, Symbol = "L", IsZeroDecimal = false, MinimumAmount = 7.00m },
            SupportedCurrency.LSL => new CurrencyInfo { Currency = currency, Symbol = "L", IsZeroDecimal = false, MinimumAmount = 7.00m },
            SupportedCurrency.NAD => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 7.00m },
            SupportedCurrency.MUR => new CurrencyInfo { Currency = currency, Symbol = "₨", IsZeroDecimal = false, MinimumAmount = 18.00m },
            SupportedCurrency.SCR => new CurrencyInfo { Currency = currency, Symbol = "₨", IsZeroDecimal = false, MinimumAmount = 7.00m },
            SupportedCurrency.KMF => new CurrencyInfo { Currency = currency, Symbol = "Fr", IsZeroDecimal = true, MinimumAmount = 225.00m },
            SupportedCurrency.MGA => new CurrencyInfo { Currency = currency, Symbol = "Ar", IsZeroDecimal = true, MinimumAmount = 2000.00m },
            SupportedCurrency.BIF => new CurrencyInfo { Currency = currency, Symbol = "Fr", IsZeroDecimal = true, MinimumAmount = 1000.00m },
            SupportedCurrency.RWF => new CurrencyInfo { Currency = currency, Symbol = "Fr", IsZeroDecimal = true, MinimumAmount = 500.00m },
            SupportedCurrency.CDF => new CurrencyInfo { Currency = currency, Symbol = "Fr", IsZeroDecimal = false, MinimumAmount = 1000.00m },
            SupportedCurrency.XAF => new CurrencyInfo { Currency = currency, Symbol = "Fr", IsZeroDecimal = true, MinimumAmount = 300.00m },
            SupportedCurrency.XOF => new CurrencyInfo { Currency = currency, Symbol = "Fr", IsZeroDecimal = true, MinimumAmount = 300.00m },
            SupportedCurrency.XPF => new CurrencyInfo { Currency = currency, Symbol = "Fr", IsZeroDecimal = true, MinimumAmount = 55.00m },
            SupportedCurrency.DJF => new CurrencyInfo { Currency = currency, Symbol = "Fr", IsZeroDecimal = true, MinimumAmount = 90.00m },
            SupportedCurrency.GNF => new CurrencyInfo { Currency = currency, Symbol = "Fr", IsZeroDecimal = true, MinimumAmount = 4500.00m },
            SupportedCurrency.LRD => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 75.00m },
            SupportedCurrency.SLE => new CurrencyInfo { Currency = currency, Symbol = "Le", IsZeroDecimal = false, MinimumAmount = 10000.00m },
            SupportedCurrency.GMD => new CurrencyInfo { Currency = currency, Symbol = "D", IsZeroDecimal = false, MinimumAmount = 25.00m },
            SupportedCurrency.SOS => new CurrencyInfo { Currency = currency, Symbol = "Sh", IsZeroDecimal = false, MinimumAmount = 285.00m },

            // Tier 3 - Asia
            SupportedCurrency.INR => new CurrencyInfo { Currency = currency, Symbol = "₹", IsZeroDecimal = false, MinimumAmount = 0.50m },
            SupportedCurrency.PKR => new CurrencyInfo { Currency = currency, Symbol = "₨", IsZeroDecimal = false, MinimumAmount = 140.00m },
            SupportedCurrency.BDT => new CurrencyInfo { Currency = currency, Symbol = "৳", IsZeroDecimal = false, MinimumAmount = 55.00m },
            SupportedCurrency.LKR => new CurrencyInfo { Currency = currency, Symbol = "Rs", IsZeroDecimal = false, MinimumAmount = 180.00m },
            SupportedCurrency.NPR => new CurrencyInfo { Currency = currency, Symbol = "₨", IsZeroDecimal = false, MinimumAmount = 67.00m },
            SupportedCurrency.BTN => new CurrencyInfo { Currency = currency, Symbol = "Nu.", IsZeroDecimal = false, MinimumAmount = 42.00m },
            SupportedCurrency.MVR => new CurrencyInfo { Currency = currency, Symbol = "Rf", IsZeroDecimal = false, MinimumAmount = 7.70m },
            SupportedCurrency.IDR => new CurrencyInfo { Currency = currency, Symbol = "Rp", IsZeroDecimal = false, MinimumAmount = 7500.00m },
            SupportedCurrency.MYR => new CurrencyInfo { Currency = currency, Symbol = "RM", IsZeroDecimal = false, MinimumAmount = 2.00m },
            SupportedCurrency.SGD => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 0.50m },
            SupportedCurrency.BND => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 0.50m },
            SupportedCurrency.THB => new CurrencyInfo { Currency = currency, Symbol = "฿", IsZeroDecimal = false, MinimumAmount = 10.00m },
            SupportedCurrency.VND => new CurrencyInfo { Currency = currency, Symbol = "₫", IsZeroDecimal = true, MinimumAmount = 12000.00m },
            SupportedCurrency.KHR => new CurrencyInfo { Currency = currency, Symbol = "៛", IsZeroDecimal = false, MinimumAmount = 2000.00m },
            SupportedCurrency.LAK => new CurrencyInfo { Currency = currency, Symbol = "₭", IsZeroDecimal = false, MinimumAmount = 8500.00m },
            SupportedCurrency.MMK => new CurrencyInfo { Currency = currency, Symbol = "Ks", IsZeroDecimal = false, MinimumAmount = 1050.00m },
            SupportedCurrency.PHP => new CurrencyInfo { Currency = currency, Symbol = "₱", IsZeroDecimal = false, MinimumAmount = 28.00m },
            SupportedCurrency.KRW => new CurrencyInfo { Currency = currency, Symbol = "₩", IsZeroDecimal = true, MinimumAmount = 650.00m },
            SupportedCurrency.MNT => new CurrencyInfo { Currency = currency, Symbol = "₮", IsZeroDecimal = false, MinimumAmount = 1700.00m },
            SupportedCurrency.KZT => new CurrencyInfo { Currency = currency, Symbol = "₸", IsZeroDecimal = false, MinimumAmount = 225.00m },
            SupportedCurrency.UZS => new CurrencyInfo { Currency = currency, Symbol = "so'm", IsZeroDecimal = false, MinimumAmount = 5500.00m },
            SupportedCurrency.KGS => new CurrencyInfo { Currency = currency, Symbol = "с", IsZeroDecimal = false, MinimumAmount = 45.00m },
            SupportedCurrency.TJS => new CurrencyInfo { Currency = currency, Symbol = "ЅМ", IsZeroDecimal = false, MinimumAmount = 5.50m },
            SupportedCurrency.AZN => new CurrencyInfo { Currency = currency, Symbol = "₼", IsZeroDecimal = false, MinimumAmount = 0.85m },
            SupportedCurrency.GEL => new CurrencyInfo { Currency = currency, Symbol = "₾", IsZeroDecimal = false, MinimumAmount = 1.35m },
            SupportedCurrency.AMD => new CurrencyInfo { Currency = currency, Symbol = "֏", IsZeroDecimal = false, MinimumAmount = 200.00m },
            SupportedCurrency.AFN => new CurrencyInfo { Currency = currency, Symbol = "؋", IsZeroDecimal = false, MinimumAmount = 35.00m },
            SupportedCurrency.YER => new CurrencyInfo { Currency = currency, Symbol = "﷼", IsZeroDecimal = false, MinimumAmount = 250.00m },
            SupportedCurrency.LBP => new CurrencyInfo { Currency = currency, Symbol = "ل.ل", IsZeroDecimal = false, MinimumAmount = 75000.00m },

            // Tier 4 - Pacific
            SupportedCurrency.HKD => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 4.00m },
            SupportedCurrency.MOP => new CurrencyInfo { Currency = currency, Symbol = "P", IsZeroDecimal = false, MinimumAmount = 4.00m },
            SupportedCurrency.TWD => new CurrencyInfo { Currency = currency, Symbol = "NT$", IsZeroDecimal = false, MinimumAmount = 15.00m },
            SupportedCurrency.FJD => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 1.10m },
            SupportedCurrency.PGK => new CurrencyInfo { Currency = currency, Symbol = "K", IsZeroDecimal = false, MinimumAmount = 3.50m },
            SupportedCurrency.SBD => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 8.00m },
            SupportedCurrency.VUV => new CurrencyInfo { Currency = currency, Symbol = "Vt", IsZeroDecimal = true, MinimumAmount = 60.00m },
            SupportedCurrency.WST => new CurrencyInfo { Currency = currency, Symbol = "T", IsZeroDecimal = false, MinimumAmount = 1.35m },
            SupportedCurrency.TOP => new CurrencyInfo { Currency = currency, Symbol = "T$", IsZeroDecimal = false, MinimumAmount = 1.20m },

            // Tier 5 - Americas
            SupportedCurrency.MXN => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 10.00m },
            SupportedCurrency.BRL => new CurrencyInfo { Currency = currency, Symbol = "R$", IsZeroDecimal = false, MinimumAmount = 0.50m },
            SupportedCurrency.ARS => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 500.00m },
            SupportedCurrency.CLP => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = true, MinimumAmount = 450.00m },
            SupportedCurrency.COP => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 2000.00m },
            SupportedCurrency.PEN => new CurrencyInfo { Currency = currency, Symbol = "S/", IsZeroDecimal = false, MinimumAmount = 1.85m },
            SupportedCurrency.UYU => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 20.00m },
            SupportedCurrency.PYG => new CurrencyInfo { Currency = currency, Symbol = "₲", IsZeroDecimal = true, MinimumAmount = 3700.00m },
            SupportedCurrency.BOB => new CurrencyInfo { Currency = currency, Symbol = "Bs", IsZeroDecimal = false, MinimumAmount = 3.45m },
            SupportedCurrency.VEF => new CurrencyInfo { Currency = currency, Symbol = "Bs", IsZeroDecimal = false, MinimumAmount = 18.00m },
            SupportedCurrency.GTQ => new CurrencyInfo { Currency = currency, Symbol = "Q", IsZeroDecimal = false, MinimumAmount = 3.90m },
            SupportedCurrency.HNL => new CurrencyInfo { Currency = currency, Symbol = "L", IsZeroDecimal = false, MinimumAmount = 12.50m },
            SupportedCurrency.NIO => new CurrencyInfo { Currency = currency, Symbol = "C$", IsZeroDecimal = false, MinimumAmount = 18.50m },
            SupportedCurrency.CRC => new CurrencyInfo { Currency = currency, Symbol = "₡", IsZeroDecimal = false, MinimumAmount = 260.00m },
            SupportedCurrency.PAB => new CurrencyInfo { Currency = currency, Symbol = "B/.", IsZeroDecimal = false, MinimumAmount = 0.50m },
            SupportedCurrency.DOP => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 28.00m },
            SupportedCurrency.HTG => new CurrencyInfo { Currency = currency, Symbol = "G", IsZeroDecimal = false, MinimumAmount = 80.00m },
            SupportedCurrency.JMD => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 78.00m },
            SupportedCurrency.TTD => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 3.40m },
            SupportedCurrency.BBD => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 1.00m },
            SupportedCurrency.XCD => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 1.35m },
            SupportedCurrency.BZD => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 1.00m },
            SupportedCurrency.BSD => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 0.50m },
            SupportedCurrency.BMD => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 0.50m },
            SupportedCurrency.KYD => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 0.40m },
            SupportedCurrency.AWG => new CurrencyInfo { Currency = currency, Symbol = "ƒ", IsZeroDecimal = false, MinimumAmount = 0.90m },
            SupportedCurrency.ANG => new CurrencyInfo { Currency = currency, Symbol = "ƒ", IsZeroDecimal = false, MinimumAmount = 0.90m },
            SupportedCurrency.SRD => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 18.00m },
            SupportedCurrency.GYD => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 105.00m },

            // Tier 6 - Eastern Europe
            SupportedCurrency.RUB => new CurrencyInfo { Currency = currency, Symbol = "₽", IsZeroDecimal = false, MinimumAmount = 45.00m },
            SupportedCurrency.UAH => new CurrencyInfo { Currency = currency, Symbol = "₴", IsZeroDecimal = false, MinimumAmount = 18.00m },
            SupportedCurrency.BYN => new CurrencyInfo { Currency = currency, Symbol = "Br", IsZeroDecimal = false, MinimumAmount = 1.65m },
            SupportedCurrency.MDL => new CurrencyInfo { Currency = currency, Symbol = "L", IsZeroDecimal = false, MinimumAmount = 9.00m },

            // Tier 7 - Others
            SupportedCurrency.AOA => new CurrencyInfo { Currency = currency, Symbol = "Kz", IsZeroDecimal = false, MinimumAmount = 420.00m },
            SupportedCurrency.MZN => new CurrencyInfo { Currency = currency, Symbol = "MT", IsZeroDecimal = false, MinimumAmount = 32.00m },
            SupportedCurrency.CVE => new CurrencyInfo { Currency = currency, Symbol = "$", IsZeroDecimal = false, MinimumAmount = 50.00m },
            SupportedCurrency.STD => new CurrencyInfo { Currency = currency, Symbol = "Db", IsZeroDecimal = false, MinimumAmount = 11000.00m },
            SupportedCurrency.FKP => new CurrencyInfo { Currency = currency, Symbol = "£", IsZeroDecimal = false, MinimumAmount = 0.30m },
            SupportedCurrency.GIP => new CurrencyInfo { Currency = currency, Symbol = "£", IsZeroDecimal = false, MinimumAmount = 0.30m },
            SupportedCurrency.SHP => new CurrencyInfo { Currency = currency, Symbol = "£", IsZeroDecimal = false, MinimumAmount = 0.30m },
            SupportedCurrency.TRY => new CurrencyInfo { Currency = currency, Symbol = "₺", IsZeroDecimal = false, MinimumAmount = 15.00m },

            _ => throw new ArgumentOutOfRangeException(nameof(currency), currency, null)
        };
    }

    /// <summary>
    /// Returns a new List on each call, so callers may sort, filter or bind it without touching any
    /// shared state. Items are ordered by Name, not by Code or by region. The default string
    /// comparer is culture-sensitive, so the order can differ with the current culture. OrderBy is
    /// stable, so two items with the same Name keep the order in which the enum values came out.
    /// </summary>
    public static List<CurrencyInfo> GetAllCurrencies()
    {
        // Enum.GetValues yields the enum's values, and Select calls GetCurrencyInfo for each one,
        // building a full set of new objects. If any single value has no arm, the exception leaves
        // the whole call, and no partial list is returned. OrderBy works out each item's Name key
        // once and then sorts. ToList then takes the sorted result so the caller gets a fixed
        // snapshot.
        return Enum.GetValues<SupportedCurrency>()
            .Select(GetCurrencyInfo)
            .OrderBy(c => c.Name)
            .ToList();
    }
}
