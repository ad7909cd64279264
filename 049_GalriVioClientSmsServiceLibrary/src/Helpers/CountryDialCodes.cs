using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace GalriVio.Client.SmsServiceLibrary.Helpers;

/// <summary>
/// Country calling codes for the phone prefix picker: name, ISO 3166-1 alpha-2 id and the
/// E.164 dial code. Several countries share a code (e.g. +1 for the NANP block, +7 for RU/KZ).
///
/// <para>
/// The whole table ships as one pipe-delimited string decoded at runtime, one row per line.
/// </para>
/// </summary>
public static class CountryDialCodes
{
    /// <summary>
    /// Pipe-delimited rows, one per line:
    ///   <c>ISO2|DialCode|Name</c>
    /// where DialCode is digits only; Decode prepends the <c>+</c>. The decoded list is sorted
    /// by country name.
    /// </summary>
    private const string Table = "\r\nAF|93|Afghanistan\r\nAL|355|Albania\r\nDZ|213|Algeria\r\nAD|376|Andorra\r\nAO|244|Angola\r\nAR|54|Argentina\r\nAM|374|Armenia\r\nAW|297|Aruba\r\nAU|61|Australia\r\nAT|43|Austria\r\nAZ|994|Azerbaijan\r\nBS|1|Bahamas\r\nBH|973|Bahrain\r\nBD|880|Bangladesh\r\nBB|1|Barbados\r\nBY|375|Belarus\r\nBE|32|Belgium\r\nBZ|501|Belize\r\nBJ|229|Benin\r\nBM|1|Bermuda\r\nBT|975|Bhutan\r\nBO|591|Bolivia\r\nBA|387|Bosnia and Herzegovina\r\nBW|267|Botswana\r\nBR|55|Brazil\r\nBN|673|Brunei\r\nBG|359|Bulgaria\r\nBF|226|Burkina Faso\r\nBI|257|Burundi\r\nKH|855|Cambodia\r\nCM|237|Cameroon\r\nCA|1|Canada\r\nCV|238|Cape Verde\r\nKY|1|Cayman Islands\r\nCF|236|Central African Republic\r\nTD|235|Chad\r\nCL|56|Chile\r\nCN|86|China\r\nCO|57|Colombia\r\nKM|269|Comoros\r\nCG|242|Congo\r\nCD|243|Congo (DRC)\r\nCR|506|Costa Rica\r\nCI|225|Cote d'Ivoire\r\nHR|385|Croatia\r\nCU|53|Cuba\r\nCW|599|Curacao\r\nCY|357|Cyprus\r\nCZ|420|Czechia\r\nDK|45|Denmark\r\nDJ|253|Djibouti\r\nDM|1|Dominica\r\nDO|1|Dominican Republic\r\nEC|593|Ecuador\r\nEG|20|Egypt\r\nSV|503|El Salvador\r\nGQ|240|Equatorial Guinea\r\nER|291|Eritrea\r\nEE|372|Estonia\r\nSZ|268|Eswatini\r\nET|251|Ethiopia\r\nFJ|679|Fiji\r\nFI|358|Finland\r\nFR|33|France\r\nGA|241|Gabon\r\nGM|220|Gambia\r\nGE|995|Georgia\r\nDE|49|Germany\r\nGH|233|Ghana\r\nGI|350|Gibraltar\r\nGR|30|Greece\r\nGL|299|Greenland\r\nGD|1|Grenada\r\nGU|1|Guam\r\nGT|502|Guatemala\r\nGN|224|Guinea\r\nGW|245|Guinea-Bissau\r\nGY|592|Guyana\r\nHT|509|Haiti\r\nHN|504|Honduras\r\nHK|852|Hong Kong\r\nHU|36|Hungary\r\nIS|354|Iceland\r\nIN|91|India\r\nID|62|Indonesia\r\nIR|98|Iran\r\nIQ|964|Iraq\r\nIE|353|Ireland\r\nIL|972|Israel\r\nIT|39|Italy\r\nJM|1|Jamaica\r\nJP|81|Japan\r\nJO|962|Jordan\r\nKZ|7|Kazakhstan\r\nKE|254|Kenya\r\nKI|686|Kiribati\r\nKW|965|Kuwait\r\nKG|996|Kyrgyzstan\r\nLA|856|Laos\r\nLV|371|Latvia\r\nLB|961|Lebanon\r\nLS|266|Lesotho\r\nLR|231|Liberia\r\nLY|218|Libya\r\nLI|423|Liechtenstein\r\nLT|370|Lithuania\r\nLU|352|Luxembourg\r\nMO|853|Macao\r\nMG|261|Madagascar\r\nMW|265|Malawi\r\nMY|60|Malaysia\r\nMV|960|Maldives\r\nML|223|Mali\r\nMT|356|Malta\r\nMH|692|Marshall Islands\r\nMR|222|Mauritania\r\nMU|230|Mauritius\r\nMX|52|Mexico\r\nFM|691|Micronesia\r\nMD|373|Moldova\r\nMC|377|Monaco\r\nMN|976|Mongolia\r\nME|382|Montenegro\r\nMA|212|Morocco\r\nMZ|258|Mozambique\r\nMM|95|Myanmar\r\nNA|264|Namibia\r\nNR|674|Nauru\r\nNP|977|Nepal\r\nNL|31|Netherlands\r\nNZ|64|New Zealand\r\nNI|505|Nicaragua\r\nNE|227|Niger\r\nNG|234|Nigeria\r\nMK|389|North Macedonia\r\nNO|47|Norway\r\nOM|968|Oman\r\nPK|92|Pakistan\r\nPW|680|Palau\r\nPS|970|Palestine\r\nPA|507|Panama\r\nPG|675|Papua New Guinea\r\nPY|595|Paraguay\r\nPE|51|Peru\r\nPH|63|Philippines\r\nPL|48|Poland\r\nPT|351|Portugal\r\nPR|1|Puerto Rico\r\nQA|974|Qatar\r\nRO|40|Romania\r\nRU|7|Russia\r\nRW|250|Rwanda\r\nKN|1|Saint Kitts and Nevis\r\nLC|1|Saint Lucia\r\nVC|1|Saint Vincent and the Grenadines\r\nWS|685|Samoa\r\nSM|378|San Marino\r\nSA|966|Saudi Arabia\r\nSN|221|Senegal\r\nRS|381|Serbia\r\nSC|248|Seychelles\r\nSL|232|Sierra Leone\r\nSG|65|Singapore\r\nSK|421|Slovakia\r\nSI|386|Slovenia\r\nSB|677|Solomon Islands\r\nSO|252|Somalia\r\nZA|27|South Africa\r\nKR|82|South Korea\r\nSS|211|South Sudan\r\nES|34|Spain\r\nLK|94|Sri Lanka\r\nSD|249|Sudan\r\nSR|597|Suriname\r\nSE|46|Sweden\r\nCH|41|Switzerland\r\nSY|963|Syria\r\nTW|886|Taiwan\r\nTJ|992|Tajikistan\r\nTZ|255|Tanzania\r\nTH|66|Thailand\r\nTL|670|Timor-Leste\r\nTG|228|Togo\r\nTO|676|Tonga\r\nTT|1|Trinidad and Tobago\r\nTN|216|Tunisia\r\nTR|90|Turkiye\r\nTM|993|Turkmenistan\r\nUG|256|Uganda\r\nUA|380|Ukraine\r\nAE|971|United Arab Emirates\r\nGB|44|United Kingdom\r\nUS|1|United States\r\nUY|598|Uruguay\r\nUZ|998|Uzbekistan\r\nVU|678|Vanuatu\r\nVE|58|Venezuela\r\nVN|84|Vietnam\r\nYE|967|Yemen\r\nZM|260|Zambia\r\nZW|263|Zimbabwe\r\n";

    /// <summary>
    /// Decoded once, on first use of All. The default Lazy mode also means concurrent first reads
    /// run Decode only once.
    /// </summary>
    private static readonly System.Lazy<IReadOnlyList<Country>> _all = new(Decode);

    /// <summary>
    /// Dial code used when the device region can't be resolved.
    /// </summary>
    public const string Fallback = "+1";

    /// <summary>Every country / calling code, sorted by country name.</summary>
    public static IReadOnlyList<Country> All => _all.Value;

    /// <summary>The dial code (e.g. <c>"+30"</c>) for an ISO-3166-1 country id, or null if unknown.</summary>
    public static string? FromIso2(string? iso2) => CountryFromIso2(iso2)?.DialCode;

    /// <summary>The country record for an ISO-3166-1 country id, or null if unknown.</summary>
    public static Country? CountryFromIso2(string? iso2)
    {
        if (string.IsNullOrWhiteSpace(iso2)) return null;
        // Table ids are upper case and compared ordinally, so " gr " matches GR; an unknown id
        // gives null.
        var key = iso2.Trim().ToUpperInvariant();
        return All.FirstOrDefault(c => c.Iso2 == key);
    }

    /// <summary>
    /// The country for a dial code (e.g. <c>"+30"</c>), or null if unknown.
    /// A code shared by several countries resolves to the <see cref="PreferredIsoByDialCode"/>
    /// entry where one exists (+1: US, +7: RU); everything else to the first row with the code.
    /// </summary>
    public static Country? FromDialCode(string? dialCode)
    {
        if (string.IsNullOrWhiteSpace(dialCode)) return null;
        var key = dialCode.Trim();
        // Without this map, "+1" would resolve to the first +1 row by name (Bahamas) and "+7" to
        // Kazakhstan. If the preferred id is missing from the table, the plain scan below still
        // runs.
        if (PreferredIsoByDialCode.TryGetValue(key, out var preferredIso)
            && CountryFromIso2(preferredIso) is { } preferred)
            return preferred;
        // Exact ordinal match after trimming: "30" without the plus returns null.
        return All.FirstOrDefault(c => c.DialCode == key);
    }

    /// <summary>Dial code matching the device's region (for defaults like the new-profile dialog); <see cref="Fallback"/> if unknown.</summary>
    public static string? FromOsRegion() => FromOsRegionCountry()?.DialCode ?? Fallback;

    /// <summary>Country record matching the device's region.</summary>
    public static Country? FromOsRegionCountry() => _osRegionCountry.Value;

    /// <summary>
    /// Read only when the region is first detected, so a capture made after that has no effect on
    /// FromOsRegionCountry.
    /// </summary>
    private static Country? _capturedOsRegion;

    /// <summary>
    /// Captures the region from the runtime culture now, before the UI culture is changed by the
    /// app's language settings; <see cref="FromOsRegionCountry"/> then prefers the captured value.
    /// Only the first capture is kept.
    /// </summary>
    public static void CaptureOsRegion()
    {
        _ = _osRegionCountry.IsValueCreated;
        // A null result leaves the field unset, so a later call tries again.
        _capturedOsRegion ??= RegionFromRuntimeCulture();
    }

    // Debug / device-log builds only.
    [Conditional("DEBUG"), Conditional("DEVICELOG")]
    private static void Warn(string message) => System.Diagnostics.Trace.WriteLine("[COUNTRYDIAL] " + message);

    private static readonly System.Lazy<Country?> _osRegionCountry = new(DetectOsRegionCountry);

    private static Country? DetectOsRegionCountry()
    {
        // A captured region wins over both culture lookups.
        if (_capturedOsRegion != null) return _capturedOsRegion;
        // Installed UI culture first, then the runtime culture.
        var r = RegionFromCulture(CultureInfo.InstalledUICulture);
        if (r != null) return r;
        r = RegionFromRuntimeCulture();
        // The fallback "+1" resolves to US through PreferredIsoByDialCode, so this is null only if
        // that lookup fails.
        return r ?? FromDialCode(Fallback);
    }

    /// <summary>Runtime-culture lookup for the OS region — can change with the UI culture (see <see cref="CaptureOsRegion"/>).</summary>
    private static Country? RegionFromRuntimeCulture()
    {
        // Exceptions are ignored so the UI-culture lookup still runs; a region absent from the
        // table also falls through.
        try { var c = CountryFromIso2(RegionInfo.CurrentRegion?.TwoLetterISORegionName); if (c != null) return c; } catch { }
        return RegionFromCulture(CultureInfo.CurrentUICulture);
    }

    private static Country? RegionFromCulture(CultureInfo? culture)
    {
        try
        {
            var name = culture?.Name;
            // The invariant culture has an empty name and yields null here.
            if (string.IsNullOrEmpty(name)) return null;
            // Neutral names such as "en" make RegionInfo throw; the catch turns that into null.
            return CountryFromIso2(new RegionInfo(name).TwoLetterISORegionName);
        }
        catch { }
        return null;
    }

    /// <summary>
    /// Split a full number into (dialCode, national). If no known dial code matches the prefix
    /// (a hand-typed / imported lead number), returns (null, fullNumber) — the caller keeps it
    /// in the local-number field as-is.
    /// </summary>
    public static (string? DialCode, string National) Split(string? fullNumber)
    {
        var v = (fullNumber ?? "").Trim();
        // Only '+'-prefixed input is split, so "0030 691…" comes back whole with a null code.
        if (!v.StartsWith('+')) return (null, v);
        // Longest matching code first.
        var match = All.Where(c => v.StartsWith(c.DialCode, StringComparison.Ordinal))
            .OrderByDescending(c => c.DialCode.Length).FirstOrDefault();
        // "+30 691-234" gives ("+30", "691-234"): only separators right after the code are
        // removed. "+30" alone gives an empty national part.
        if (match != null) return (match.DialCode, v[match.DialCode.Length..].TrimStart(' ', '-'));
        return (null, v);
    }

    /// <summary>
    /// Combine dial code + local number for the stored full phone_number. Local digits have the
    /// leading trunk zero stripped ("07438…" → "7438…") except for +39 (Italy, which keeps it);
    /// empty national → empty string.
    /// </summary>
    public static string Combine(string? dialCode, string? national)
    {
        var code = (dialCode ?? "").Trim();
        // Drops spaces, dashes, brackets and any '+' from the local part.
        var digits = new string((national ?? "").Where(char.IsDigit).ToArray());
        if (digits.Length == 0) return "";
        if (code.Length == 0) return digits; // no code → keep what was typed (digits only)
        // Only one zero is removed: ("+44", "07438 123") gives "+447438123", while ("+39", "06
        // 12") gives "+390612". The code itself is used as given.
        if (digits.StartsWith('0') && !_keepsTrunkZero.Contains(code))
            digits = digits[1..];
        return code + digits;
    }

    private static List<Country> Decode()
    {
        // Rows end in "\r\n". Splitting on '\n' and trimming removes the '\r', and the empty first
        // and last entries are dropped.
        return Table.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(line => line.Split('|'))
            .Where(parts => parts.Length == 3)
            .Select(parts => new Country(parts[0], parts[2], "+" + parts[1]))
            .OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// A country / calling code. <see cref="Display"/> is the dropdown's one-line "+30 · Greece"
    /// rendering.
    /// </summary>
    public sealed record Country(string Iso2, string Name, string DialCode)
    {
        public string Display => $"{DialCode} · {Name}";
    }

    /// <summary>
    /// Codes whose local digits keep the leading trunk zero (Italy).
    /// </summary>
    private static readonly HashSet<string> _keepsTrunkZero = new(StringComparer.Ordinal) { "+39" };

    /// <summary>
    /// Codes shared by several countries: which one a dial-code lookup prefers. +1 resolves to US
    /// and +7 to RU.
    /// </summary>
    private static readonly Dictionary<string, string> PreferredIsoByDialCode = new(StringComparer.Ordinal) { ["+1"] = "US", ["+7"] = "RU" };
}
