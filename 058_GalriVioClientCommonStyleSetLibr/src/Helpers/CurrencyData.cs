/*
 * Supplies a fixed catalog of currencies for pickers and labels in the UI. GetCurrencies builds a
 * new List<CurrencyModel> on every call by adding hard-coded entries in a set order, with US
 * Dollar, Euro and Turkish Lira at the front and the remaining currencies after them. Nothing is
 * read from the device culture, a file or a service, so the result is the same on every platform
 * and every call. Each entry carries a three-letter Code, a display Symbol and an English Name.
 * CurrencyModel implements INotifyPropertyChanged so instances can be data-bound, but its
 * properties are plain auto-properties.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GalriVio.Client.CommonStyleSetLibrary.UI.MAUI.Helpers
{
    /// <summary>
    /// One currency row for display and binding. Instances have no constructor logic and are filled
    /// with object initializers, so any property left unset stays null.
    /// </summary>
    public class CurrencyModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Three-letter upper-case code. Code is the field to match or store a selection by,
        /// because Symbol repeats across many rows and Name is free English text.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Display symbol, from one character ("$") to several ("B/.", "so'm", "CHF"). Layouts must
        /// not assume a fixed width or a single glyph, and some values use right-to-left scripts.
        /// </summary>
        public string Symbol { get; set; }
        /// <summary>
        /// English display name. Several names contain accented letters (Bolívar, Colón, Guaraní),
        /// so sorting or searching by Name should be culture-aware to keep those rows in the
        /// expected place.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Raised only when OnPropertyChanged is called. Assigning Code, Symbol or Name through
        /// their setters does not raise it by itself, so a bound view will not refresh after such
        /// an assignment.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name when no argument is
        /// passed. A call from a property setter therefore reports that property without a
        /// hard-coded string.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional invoke skips the call when no handler is subscribed, so raising
            // with no listeners does nothing and does not throw.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Static holder for the currency catalog. It keeps no cached state, so there is nothing to
    /// initialize or reset between calls.
    /// </summary>
    public static class CurrencyData
    {
        /// <summary>
        /// Returns a newly built list on each call. Callers may sort, filter or edit the list and
        /// its items without affecting what any other caller gets. The cost is that each call
        /// allocates every entry again, so callers that bind repeatedly may want to keep one
        /// result.
        /// </summary>
        public static List<CurrencyModel> GetCurrencies()
        {
            // A local list is filled and returned. Its order is the order of the Add calls below,
            // which is the order a bound picker shows when no sorting is applied.
            var list = new List<CurrencyModel>();

            // World currencies
            list.Add(new CurrencyModel { Code = "USD", Symbol = "$", Name = "US Dollar" });
            // The Euro follows the US Dollar so the most used choices sit at the top of an
            // unsorted list.
            list.Add(new CurrencyModel { Code = "EUR", Symbol = "€", Name = "Euro" });
            // Turkish Lira is the third fixed leading entry. Anything that picks a default by
            // index, for example index 0 for USD, depends on these first rows staying where they
            // are.
            list.Add(new CurrencyModel { Code = "TRY", Symbol = "₺", Name = "Turkish Lira" });
            // From here the rows are grouped mainly by the unit word in Name (Afghani, Ariary,
            // Baht, Balboa, ...), not by Code.
            list.Add(new CurrencyModel { Code = "AFN", Symbol = "؋", Name = "Afghan Afghani" });
            list.Add(new CurrencyModel { Code = "TOP", Symbol = "T$", Name = "Tongan Pa'anga" });
            list.Add(new CurrencyModel { Code = "MGA", Symbol = "Ar", Name = "Malagasy Ariary" });
            list.Add(new CurrencyModel { Code = "THB", Symbol = "฿", Name = "Thai Baht" });
            list.Add(new CurrencyModel { Code = "PAB", Symbol = "B/.", Name = "Panamanian Balboa" });
            list.Add(new CurrencyModel { Code = "ETB", Symbol = "Br", Name = "Ethiopian Birr" });
            // VEF and BOB share the symbol "Bs". This is one of several cases where only Code
            // tells two rows apart.
            list.Add(new CurrencyModel { Code = "VEF", Symbol = "Bs", Name = "Venezuelan Bolívar" });
            list.Add(new CurrencyModel { Code = "BOB", Symbol = "Bs", Name = "Bolivian Boliviano" });
            list.Add(new CurrencyModel { Code = "GHS", Symbol = "₵", Name = "Ghanaian Cedi" });
            list.Add(new CurrencyModel { Code = "CRC", Symbol = "₡", Name = "Costa Rican Colón" });
            list.Add(new CurrencyModel { Code = "NIO", Symbol = "C$", Name = "Nicaraguan Córdoba" });
            list.Add(new CurrencyModel { Code = "GMD", Symbol = "D", Name = "Gambian Dalasi" });
            list.Add(new CurrencyModel { Code = "MKD", Symbol = "ден", Name = "Macedonian Denar" });
            list.Add(new CurrencyModel { Code = "BHD", Symbol = ".د.ب", Name = "Bahraini Dinar" });
            list.Add(new CurrencyModel { Code = "DZD", Symbol = "د.ج", Name = "Algerian Dinar" });
            list.Add(new CurrencyModel { Code = "JOD", Symbol = "د.ا", Name = "Jordanian Dinar" });
            list.Add(new CurrencyModel { Code = "KWD", Symbol = "د.ك", Name = "Kuwaiti Dinar" });
            list.Add(new CurrencyModel { Code = "RSD", Symbol = "дин", Name = "Serbian Dinar" });
            list.Add(new CurrencyModel { Code = "TND", Symbol = "د.ت", Name = "Tunisian Dinar" });
            list.Add(new CurrencyModel { Code = "AED", Symbol = "د.إ", Name = "UAE Dirham" });
            list.Add(new CurrencyModel { Code = "MAD", Symbol = "د.م.", Name = "Moroccan Dirham" });
            list.Add(new CurrencyModel { Code = "STD", Symbol = "Db", Name = "São Tomé and Príncipe Dobra" });
            // Start of the Dollar group. Most rows here use "$", so a symbol-to-currency lookup
            // over this list would return whichever "$" row comes first, which is USD at the top.
            list.Add(new CurrencyModel { Code = "BSD", Symbol = "$", Name = "Bahamian Dollar" });
            list.Add(new CurrencyModel { Code = "FJD", Symbol = "$", Name = "Fijian Dollar" });
            list.Add(new CurrencyModel { Code = "GYD", Symbol = "$", Name = "Guyanese Dollar" });
            list.Add(new CurrencyModel { Code = "KYD", Symbol = "$", Name = "Cayman Islands Dollar" });
            list.Add(new CurrencyModel { Code = "LRD", Symbol = "$", Name = "Liberian Dollar" });
            list.Add(new CurrencyModel { Code = "SBD", Symbol = "$", Name = "Solomon Islands Dollar" });
            list.Add(new CurrencyModel { Code = "SRD", Symbol = "$", Name = "Surinamese Dollar" });
            list.Add(new CurrencyModel { Code = "AUD", Symbol = "$", Name = "Australian Dollar" });
            list.Add(new CurrencyModel { Code = "BBD", Symbol = "$", Name = "Barbadian Dollar" });
            list.Add(new CurrencyModel { Code = "BMD", Symbol = "$", Name = "Bermudian Dollar" });
            list.Add(new CurrencyModel { Code = "BND", Symbol = "$", Name = "Brunei Dollar" });
            list.Add(new CurrencyModel { Code = "BZD", Symbol = "$", Name = "Belize Dollar" });
            list.Add(new CurrencyModel { Code = "CAD", Symbol = "$", Name = "Canadian Dollar" });
            list.Add(new CurrencyModel { Code = "HKD", Symbol = "$", Name = "Hong Kong Dollar" });
            list.Add(new CurrencyModel { Code = "JMD", Symbol = "$", Name = "Jamaican Dollar" });
            list.Add(new CurrencyModel { Code = "NAD", Symbol = "$", Name = "Namibian Dollar" });
            list.Add(new CurrencyModel { Code = "NZD", Symbol = "$", Name = "New Zealand Dollar" });
            list.Add(new CurrencyModel { Code = "SGD", Symbol = "$", Name = "Singapore Dollar" });
            list.Add(new CurrencyModel { Code = "TTD", Symbol = "$", Name = "Trinidad and Tobago Dollar" });
            // Unlike its neighbours, TWD uses the prefixed "NT$", as TOP ("T$"), NIO ("C$") and
            // BRL ("R$") do elsewhere.
            list.Add(new CurrencyModel { Code = "TWD", Symbol = "NT$", Name = "New Taiwan Dollar" });
            list.Add(new CurrencyModel { Code = "XCD", Symbol = "$", Name = "East Caribbean Dollar" });
            list.Add(new CurrencyModel { Code = "VND", Symbol = "₫", Name = "Vietnamese Dong" });
            list.Add(new CurrencyModel { Code = "AMD", Symbol = "֏", Name = "Armenian Dram" });
            // CVE also uses "$" although its name is not a dollar, so grouping by symbol and
            // grouping by name give different sets.
            list.Add(new CurrencyModel { Code = "CVE", Symbol = "$", Name = "Cape Verdean Escudo" });
            list.Add(new CurrencyModel { Code = "AWG", Symbol = "ƒ", Name = "Aruban Florin" });
            list.Add(new CurrencyModel { Code = "HUF", Symbol = "Ft", Name = "Hungarian Forint" });
            // Start of the Franc group. Most rows here share "Fr", except CHF below.
            list.Add(new CurrencyModel { Code = "BIF", Symbol = "Fr", Name = "Burundian Franc" });
            list.Add(new CurrencyModel { Code = "CDF", Symbol = "Fr", Name = "Congolese Franc" });
            // For CHF the symbol is the same text as the code, so a view that shows "Symbol
            // (Code)" would show the same text twice for this row.
            list.Add(new CurrencyModel { Code = "CHF", Symbol = "CHF", Name = "Swiss Franc" });
            list.Add(new CurrencyModel { Code = "DJF", Symbol = "Fr", Name = "Djiboutian Franc" });
            list.Add(new CurrencyModel { Code = "GNF", Symbol = "Fr", Name = "Guinean Franc" });
            list.Add(new CurrencyModel { Code = "RWF", Symbol = "Fr", Name = "Rwandan Franc" });
            list.Add(new CurrencyModel { Code = "XOF", Symbol = "Fr", Name = "West African CFA Franc" });
            list.Add(new CurrencyModel { Code = "XPF", Symbol = "Fr", Name = "CFP Franc" });
            list.Add(new CurrencyModel { Code = "KMF", Symbol = "Fr", Name = "Comorian Franc" });
            list.Add(new CurrencyModel { Code = "XAF", Symbol = "Fr", Name = "Central African CFA Franc" });
            list.Add(new CurrencyModel { Code = "HTG", Symbol = "G", Name = "Haitian Gourde" });
            list.Add(new CurrencyModel { Code = "PYG", Symbol = "₲", Name = "Paraguayan Guaraní" });
            list.Add(new CurrencyModel { Code = "UAH", Symbol = "₴", Name = "Ukrainian Hryvnia" });
            list.Add(new CurrencyModel { Code = "PGK", Symbol = "K", Name = "Papua New Guinean Kina" });
            list.Add(new CurrencyModel { Code = "LAK", Symbol = "₭", Name = "Lao Kip" });
            list.Add(new CurrencyModel { Code = "CZK", Symbol = "Kč", Name = "Czech Koruna" });
            // SEK, ISK, DKK and NOK all use "kr". A view showing only the symbol cannot tell these
            // four apart.
            list.Add(new CurrencyModel { Code = "SEK", Symbol = "kr", Name = "Swedish Krona" });
            list.Add(new CurrencyModel { Code = "ISK", Symbol = "kr", Name = "Icelandic Króna" });
            list.Add(new CurrencyModel { Code = "DKK", Symbol = "kr", Name = "Danish Krone" });
            list.Add(new CurrencyModel { Code = "NOK", Symbol = "kr", Name = "Norwegian Krone" });
            list.Add(new CurrencyModel { Code = "HRK", Symbol = "kn", Name = "Croatian Kuna" });
            list.Add(new CurrencyModel { Code = "MWK", Symbol = "MK", Name = "Malawian Kwacha" });
            list.Add(new CurrencyModel { Code = "AOA", Symbol = "Kz", Name = "Angolan Kwanza" });
            list.Add(new CurrencyModel { Code = "MMK", Symbol = "Ks", Name = "Myanmar Kyat" });
            list.Add(new CurrencyModel { Code = "GEL", Symbol = "₾", Name = "Georgian Lari" });
            list.Add(new CurrencyModel { Code = "LVL", Symbol = "Ls", Name = "Latvian Lats" });
            // "L" is shared by ALL, HNL, MDL, SZL and LSL, while SLE uses "Le" and RON uses "lei".
            list.Add(new CurrencyModel { Code = "ALL", Symbol = "L", Name = "Albanian Lek" });
            list.Add(new CurrencyModel { Code = "HNL", Symbol = "L", Name = "Honduran Lempira" });
            list.Add(new CurrencyModel { Code = "SLE", Symbol = "Le", Name = "Sierra Leonean Leone" });
            list.Add(new CurrencyModel { Code = "MDL", Symbol = "L", Name = "Moldovan Leu" });
            list.Add(new CurrencyModel { Code = "RON", Symbol = "lei", Name = "Romanian Leu" });
            list.Add(new CurrencyModel { Code = "BGN", Symbol = "лв", Name = "Bulgarian Lev" });
            list.Add(new CurrencyModel { Code = "SZL", Symbol = "L", Name = "Swazi Lilangeni" });
            list.Add(new CurrencyModel { Code = "LTL", Symbol = "Lt", Name = "Lithuanian Litas" });
            list.Add(new CurrencyModel { Code = "LSL", Symbol = "L", Name = "Lesotho Loti" });
            list.Add(new CurrencyModel { Code = "AZN", Symbol = "₼", Name = "Azerbaijani Manat" });
            list.Add(new CurrencyModel { Code = "BAM", Symbol = "КМ", Name = "Bosnia and Herzegovina Convertible Mark" });
            list.Add(new CurrencyModel { Code = "MZN", Symbol = "MT", Name = "Mozambican Metical" });
            list.Add(new CurrencyModel { Code = "NGN", Symbol = "₦", Name = "Nigerian Naira" });
            list.Add(new CurrencyModel { Code = "BTN", Symbol = "Nu.", Name = "Bhutanese Ngultrum" });
            list.Add(new CurrencyModel { Code = "MRO", Symbol = "UM", Name = "Mauritanian Ouguiya" });
            list.Add(new CurrencyModel { Code = "MOP", Symbol = "P", Name = "Macanese Pataca" });
            // Most Peso rows use "$" as well. PHP uses "₱" instead.
            list.Add(new CurrencyModel { Code = "ARS", Symbol = "$", Name = "Argentine Peso" });
            list.Add(new CurrencyModel { Code = "CLP", Symbol = "$", Name = "Chilean Peso" });
            list.Add(new CurrencyModel { Code = "COP", Symbol = "$", Name = "Colombian Peso" });
            list.Add(new CurrencyModel { Code = "DOP", Symbol = "$", Name = "Dominican Peso" });
            list.Add(new CurrencyModel { Code = "MXN", Symbol = "$", Name = "Mexican Peso" });
            list.Add(new CurrencyModel { Code = "PHP", Symbol = "₱", Name = "Philippine Peso" });
            list.Add(new CurrencyModel { Code = "UYU", Symbol = "$", Name = "Uruguayan Peso" });
            // "£" is shared by FKP, GIP, SHP, EGP and GBP, and GBP comes last of them. A
            // first-match lookup on "£" therefore returns FKP, not GBP.
            list.Add(new CurrencyModel { Code = "FKP", Symbol = "£", Name = "Falkland Islands Pound" });
            list.Add(new CurrencyModel { Code = "GIP", Symbol = "£", Name = "Gibraltar Pound" });
            list.Add(new CurrencyModel { Code = "SHP", Symbol = "£", Name = "Saint Helena Pound" });
            list.Add(new CurrencyModel { Code = "EGP", Symbol = "£", Name = "Egyptian Pound" });
            list.Add(new CurrencyModel { Code = "LBP", Symbol = "ل.ل", Name = "Lebanese Pound" });
            list.Add(new CurrencyModel { Code = "GBP", Symbol = "£", Name = "British Pound Sterling" });
            // BWP repeats the "P" used by MOP above.
            list.Add(new CurrencyModel { Code = "BWP", Symbol = "P", Name = "Botswanan Pula" });
            list.Add(new CurrencyModel { Code = "GTQ", Symbol = "Q", Name = "Guatemalan Quetzal" });
            list.Add(new CurrencyModel { Code = "ZAR", Symbol = "R", Name = "South African Rand" });
            list.Add(new CurrencyModel { Code = "BRL", Symbol = "R$", Name = "Brazilian Real" });
            list.Add(new CurrencyModel { Code = "OMR", Symbol = "ر.ع.", Name = "Omani Rial" });
            list.Add(new CurrencyModel { Code = "QAR", Symbol = "ر.ق", Name = "Qatari Rial" });
            list.Add(new CurrencyModel { Code = "YER", Symbol = "﷼", Name = "Yemeni Rial" });
            list.Add(new CurrencyModel { Code = "KHR", Symbol = "៛", Name = "Cambodian Riel" });
            list.Add(new CurrencyModel { Code = "MYR", Symbol = "RM", Name = "Malaysian Ringgit" });
            list.Add(new CurrencyModel { Code = "SAR", Symbol = "ر.س", Name = "Saudi Riyal" });
            list.Add(new CurrencyModel { Code = "RUB", Symbol = "₽", Name = "Russian Ruble" });
            // "₨" is used by MUR, SCR, NPR and PKR, while LKR uses "Rs" and INR uses "₹".
            list.Add(new CurrencyModel { Code = "MUR", Symbol = "₨", Name = "Mauritian Rupee" });
            list.Add(new CurrencyModel { Code = "SCR", Symbol = "₨", Name = "Seychellois Rupee" });
            list.Add(new CurrencyModel { Code = "LKR", Symbol = "Rs", Name = "Sri Lankan Rupee" });
            list.Add(new CurrencyModel { Code = "NPR", Symbol = "₨", Name = "Nepalese Rupee" });
            list.Add(new CurrencyModel { Code = "INR", Symbol = "₹", Name = "Indian Rupee" });
            list.Add(new CurrencyModel { Code = "PKR", Symbol = "₨", Name = "Pakistani Rupee" });
            list.Add(new CurrencyModel { Code = "IDR", Symbol = "Rp", Name = "Indonesian Rupiah" });
            list.Add(new CurrencyModel { Code = "ILS", Symbol = "₪", Name = "Israeli New Shekel" });
            // KES, SOS, TZS and UGX all use "Sh".
            list.Add(new CurrencyModel { Code = "KES", Symbol = "Sh", Name = "Kenyan Shilling" });
            list.Add(new CurrencyModel { Code = "SOS", Symbol = "Sh", Name = "Somali Shilling" });
            list.Add(new CurrencyModel { Code = "TZS", Symbol = "Sh", Name = "Tanzanian Shilling" });
            list.Add(new CurrencyModel { Code = "UGX", Symbol = "Sh", Name = "Ugandan Shilling" });
            list.Add(new CurrencyModel { Code = "PEN", Symbol = "S/", Name = "Peruvian Sol" });
            list.Add(new CurrencyModel { Code = "KGS", Symbol = "с", Name = "Kyrgyzstani Som" });
            list.Add(new CurrencyModel { Code = "UZS", Symbol = "so'm", Name = "Uzbekistani Som" });
            list.Add(new CurrencyModel { Code = "TJS", Symbol = "ЅМ", Name = "Tajikistani Somoni" });
            list.Add(new CurrencyModel { Code = "BDT", Symbol = "৳", Name = "Bangladeshi Taka" });
            list.Add(new CurrencyModel { Code = "WST", Symbol = "T", Name = "Samoan Tala" });
            list.Add(new CurrencyModel { Code = "KZT", Symbol = "₸", Name = "Kazakhstani Tenge" });
            list.Add(new CurrencyModel { Code = "MNT", Symbol = "₮", Name = "Mongolian Tugrik" });
            list.Add(new CurrencyModel { Code = "VUV", Symbol = "Vt", Name = "Vanuatu Vatu" });
            list.Add(new CurrencyModel { Code = "KRW", Symbol = "₩", Name = "South Korean Won" });
            // JPY and CNY both use "¥". Display code that needs to tell them apart has to show
            // Code.
            list.Add(new CurrencyModel { Code = "JPY", Symbol = "¥", Name = "Japanese Yen" });
            list.Add(new CurrencyModel { Code = "CNY", Symbol = "¥", Name = "Chinese Yuan" });
            list.Add(new CurrencyModel { Code = "PLN", Symbol = "zł", Name = "Polish Zloty" });
            list.Add(new CurrencyModel { Code = "MVR", Symbol = "Rf", Name = "Maldivian Rufiyaa" });
            // ZMW uses "ZK", while MWK above uses "MK", though both names end in Kwacha.
            list.Add(new CurrencyModel { Code = "ZMW", Symbol = "ZK", Name = "Zambian Kwacha" });
            // ANG repeats the "ƒ" symbol of AWG. Rows added after this line appear at the end of
            // an unsorted list.
            list.Add(new CurrencyModel { Code = "ANG", Symbol = "ƒ", Name = "Netherlands Antillean Guilder" });

            // The caller owns the returned list. No copy is kept here, and a later call builds new
            // CurrencyModel instances instead of reusing these.
            return list;
        }
    }
}
