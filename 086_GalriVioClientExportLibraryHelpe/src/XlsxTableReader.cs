/*
 * Reads one worksheet of an .xlsx package by opening the stream as a ZIP archive and parsing its
 * XML parts with LINQ to XML. Read resolves the sheet list from the workbook and its relationships
 * part. It loads the shared string table and the set of date-styled style indexes once per call,
 * then walks each row's cells into a grid of strings that CsvTableReader.Build turns into the
 * table. Cell text is normalised: shared and inline strings are resolved, booleans are spelled
 * out, and date serials and ISO dates are written as yyyy-MM-dd, with HH:mm added when there is a
 * time part.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;
using GalriVio.Client.ExportLibrary.Models;

namespace GalriVio.Client.ExportLibrary.Helpers;

/// <summary>
/// .xlsx (Office Open XML) okuyucu - minimum temelli. Dosya bir ZIP arsividir; icindeki
/// XML'leri dogrudan okur, dis SpreadsheetML kutuphanesine gerek yok. Okur: sayfalar,
/// paylasilan metinler (sharedStrings), tarih bicimleri (styles) ve satir/hucre duzeni. Formul
/// hucreleri hesaplanmis (cached) sonuclariyla okunur; ilk sayfa secilir.
/// </summary>
public static class XlsxTableReader
{
    /// <summary>
    /// These namespaces are used to match the sheet markup, the r:id attribute on sheet elements
    /// and the package relationship entries, so elements in any other namespace are not found.
    /// </summary>
    private static readonly XNamespace M = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
    private static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    private static readonly XNamespace PR = "http://schemas.openxmlformats.org/package/2006/relationships";

    /// <summary>
    /// Holds a sheet's display name and the ZIP entry path that Sheets resolved for it.
    /// </summary>
    private sealed record SheetRef(string Name, string Path);

    /// <summary>SpreadsheetML sutun siniri (A..XFD).</summary>
    private const int MaxColumns = 16384;

    /// <summary>Dosyadaki sayfa adlarini sirayla (ilk sayfa en oncedekidir).</summary>
    public static IReadOnlyList<string> GetSheetNames(Stream stream)
    {
        // leaveOpen keeps the caller's stream usable after the archive is disposed, so the caller
        // still owns it.
        using var zip = new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: true);
        return Sheets(zip).Select(s => s.Name).ToArray();
    }

    /// <param name="sheetName">Okunacak sayfanin adi (store.sheetName'den verilir); null ise ilk
    /// sayfa - bu, secili store'un tablosu yokken (ornegin Urunler) diger sayfa yerine gecmesini onler.</param>
    public static ImportedTable Read(Stream stream, string? sheetName = null, TableReadOptions? options = null)
    {
        using var zip = new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: true);

        var sheets = Sheets(zip);
        if (sheets.Count == 0) throw new InvalidDataException("Excel dosyasinda sayfa yok.");

        SheetRef sheet;
        if (sheetName is not null)
        {
            // Sheet names are matched case-insensitively, and an unknown name throws with the list
            // of names that do exist.
            sheet = sheets.FirstOrDefault(s => string.Equals(s.Name, sheetName, StringComparison.OrdinalIgnoreCase))
                    ?? throw new ArgumentException(
                        $"Sayfa bulunamadi: '{sheetName}'. Var olanlar: {string.Join(", ", sheets.Select(s => s.Name))}");
        }
        else
        {
            sheet = sheets[0];
        }

        // Both lookups are indexed by cell data: the shared table by a cell's v value and the date
        // set by its s attribute.
        var shared = SharedStrings(zip);
        var dateStyles = DateStyles(zip);

        XDocument doc;
        using (var s = (zip.GetEntry(sheet.Path) ?? throw new InvalidDataException("Sayfa verisi yok: " + sheet.Path)).Open())
            doc = XDocument.Load(s);

        // A sheet without sheetData yields an empty grid. Row r attributes are not read, so a row
        // that is absent from the XML adds no empty row.
        var rows = doc.Root!.Element(M + "sheetData")?.Elements(M + "row") ?? Enumerable.Empty<XElement>();
        var grid = new List<List<string?>>();     // [0] = ustbilgi satiri
        foreach (var row in rows)
        {
            var cells = new List<string?>();
            int next = 0;                          // bicim kaymalarina karsi baVurulan sutun indeksi
            foreach (var c in row.Elements(M + "c"))
            {
                // The column comes from the cell reference, or sits right after the previous cell
                // if the reference is missing. Example: cells A1 and C1 give indexes 0 and 2, so
                // one null is padded in and the row becomes [a, null, c].
                int idx = ColumnIndex((string?)c.Attribute("r")) ?? next;
                while (cells.Count < idx) cells.Add(null);
                cells.Add(CellValue(c, shared, dateStyles));
                next = idx + 1;
            }
            grid.Add(cells);
        }

        // Ustbilgi = ilk satir; ayristirmayi CSV okuyyucuyla AYNI anlamsal kurallar paylasir.
        return CsvTableReader.Build(sheet.Name, grid);
    }

    private static List<SheetRef> Sheets(ZipArchive zip)
    {
        var wb = Load(zip, "xl/workbook.xml")
                 ?? throw new InvalidDataException("Gecerli bir .xlsx dosyasi degil (xl/workbook.xml yok).");
        // This maps each relationship Id to its Target. If the rels part is missing, the map is
        // empty and every sheet is skipped. Duplicate Ids make ToDictionary throw.
        var rels = Load(zip, "xl/_rels/workbook.xml.rels")?.Root?.Elements(PR + "Relationship")
                   .ToDictionary(x => (string?)x.Attribute("Id")!, x => (string?)x.Attribute("Target")!)
                   ?? new Dictionary<string, string>();

        var list = new List<SheetRef>();
        foreach (var s in wb.Root!.Element(M + "sheets")?.Elements(M + "sheet") ?? Enumerable.Empty<XElement>())
        {
            string? rid = (string?)s.Attribute(R + "id");
            // A sheet is skipped when its relationship cannot be resolved, so sheets[0] in Read is
            // the first resolvable sheet in workbook order.
            if (rid is null || !rels.TryGetValue(rid, out var target)) continue;
            // "worksheets/sheet1.xml" becomes "xl/worksheets/sheet1.xml".
            // "/xl/worksheets/sheet2.xml" only loses its leading slash.
            string path = target.StartsWith('/') ? target.TrimStart('/') : "xl/" + target;
            list.Add(new SheetRef((string?)s.Attribute("name") ?? "Sheet", path.Replace('\\', '/')));
        }
        return list;
    }

    private static List<string> SharedStrings(ZipArchive zip)
    {
        var doc = Load(zip, "xl/sharedStrings.xml");
        // When the shared strings part is missing, the list is empty and every "s" cell resolves
        // to null.
        if (doc is null) return [];
        // si = tek parca ya da zengin metin (r/t parcalarinin birlesimi)
        return doc.Root!.Elements(M + "si").Select(RichText).ToList();
    }

    /// <summary>
    /// The result is the plain t text if present, otherwise the run texts concatenated. Other
    /// children of si are ignored.
    /// </summary>
    private static string RichText(XElement si) =>
        si.Element(M + "t") is { } t ? t.Value
            : string.Concat(si.Elements(M + "r").Select(r => r.Element(M + "t")?.Value));

    /// <summary>Tarih bicimindeki stil dizinleri (yerlesik + ozel numFmt icinde y/d/h olanlar).</summary>
    private static HashSet<int> DateStyles(ZipArchive zip)
    {
        var ids = new HashSet<int>();
        var doc = Load(zip, "xl/styles.xml");
        if (doc is null) return ids;

        // This maps numFmtId to its format code. A missing formatCode becomes "", which contains
        // no date letters.
        var custom = doc.Root!.Element(M + "numFmts")?.Elements(M + "numFmt")
                       .ToDictionary(n => (int)n.Attribute("numFmtId")!, n => (string?)n.Attribute("formatCode") ?? "")
                     ?? new Dictionary<int, string>();
        var xfs = doc.Root!.Element(M + "cellXfs")?.Elements(M + "xf").ToList() ?? [];
        // The position i in cellXfs is the number a cell's s attribute refers to, which is why i
        // is stored rather than numFmtId.
        for (int i = 0; i < xfs.Count; i++)
        {
            int id = (int?)xfs[i].Attribute("numFmtId") ?? 0;
            if (IsBuiltinDate(id) || (custom.TryGetValue(id, out var code) && IsDateFormat(code)))
                ids.Add(i);
        }
        return ids;
    }

    /// <summary>
    /// These built-in ids have no numFmt entry to inspect, so they are listed directly as date
    /// formats.
    /// </summary>
    private static bool IsBuiltinDate(int id) => id is (>= 14 and <= 22) or (>= 27 and <= 36) or (>= 45 and <= 47) or (>= 50 and <= 58);

    private static bool IsDateFormat(string code)
    {
        // Yalnizca bicim belirteclerini say: tirnak icindeki ve koseli parantezli kisimlari atla.
        var sb = new StringBuilder();
        bool quoted = false, bracketed = false;
        for (int i = 0; i < code.Length; i++)
        {
            char ch = code[i];
            // A backslash escapes the next character, and both are skipped. Examples: "yyyy-mm-dd"
            // returns true, "[Red]0.00" returns false because bracketed text is dropped, and
            // "0\"d\"" returns false because quoted text is skipped. Only y, d and h decide, so m
            // alone does not count.
            if (ch == '\\') { i++; continue; }
            if (ch == '"') { quoted = !quoted; continue; }
            if (quoted) continue;
            if (ch == '[') { bracketed = true; continue; }
            if (ch == ']') { bracketed = false; continue; }
            if (!bracketed) sb.Append(char.ToLowerInvariant(ch));
        }
        return sb.ToString().IndexOfAny(['y', 'd', 'h']) >= 0;
    }

    private static string? CellValue(XElement c, List<string> shared, HashSet<int> dateStyles)
    {
        string? t = (string?)c.Attribute("t");
        string? v = c.Element(M + "v")?.Value;      // ham deger (tip belirtilmediyse pay. numara)

        switch (t)
        {
            case "s":
                // A non-numeric or out-of-range index gives null instead of throwing.
                return int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int si)
                       && si >= 0 && si < shared.Count ? shared[si] : null;
            case "inlineStr":
                return c.Element(M + "is") is { } isEl ? RichText(isEl) : null;
            case "str" or "e":
                return v;
            case "b":
                // "1" becomes "TRUE" and "0" becomes "FALSE". Any other value is returned as it
                // is.
                return v == "1" ? "TRUE" : v == "0" ? "FALSE" : v;
            case "d":
                // ISO text that fails to parse is returned unchanged.
                return DateTime.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var iso)
                    ? FormatDate(iso) : v;
        }

        // Untyped cells hold numbers, and a cell with no v gives null.
        if (v is null) return null;                                  // t yok + v yok
        int style = (int?)c.Attribute("s") ?? 0;
        // The bounds are the range DateTime.FromOADate accepts, so an out-of-range serial in a
        // date-styled cell is returned raw instead of throwing. A fraction of .5 adds a time of
        // 12:00.
        if (dateStyles.Contains(style)
            && double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out double serial)
            && serial is > -657435.0 and < 2958466.0)
            return FormatDate(DateTime.FromOADate(serial));

        return v;
    }

    private static string FormatDate(DateTime d) =>
        d.TimeOfDay.TotalSeconds < 1 ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                                     : d.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

    /// <summary>"A1" -> 0, "B1" -> 1, "AA1" -> 26 ... (sifir tabanli indeks)</summary>
    private static int? ColumnIndex(string? cellRef)
    {
        if (string.IsNullOrEmpty(cellRef)) return null;
        int n = 0, i = 0;
        // Digits end the loop. For "XFD" the value goes 24, then 630, then 16384, so the result is
        // 16383, the last column. "XFE" reaches 16385 and returns null.
        while (i < cellRef.Length && char.IsAsciiLetter(cellRef[i]))
        {
            n = n * 26 + (char.ToUpperInvariant(cellRef[i]) - 'A' + 1);
            if (n > MaxColumns) return null;
            i++;
        }
        return i == 0 ? null : n - 1;
    }

    /// <summary>
    /// A missing entry returns null so optional parts can be skipped, while malformed XML still
    /// throws from XDocument.Load.
    /// </summary>
    private static XDocument? Load(ZipArchive zip, string path)
    {
        var e = zip.GetEntry(path);
        if (e is null) return null;
        using var s = e.Open();
        return XDocument.Load(s);
    }
}
