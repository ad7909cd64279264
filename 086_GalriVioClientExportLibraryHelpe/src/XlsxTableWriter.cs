using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace GalriVio.Client.ExportLibrary.Helpers;

/// <summary>
/// .xlsx (Office Open XML) yazici - <see cref="XlsxTableReader"/>'in karsiligi. Dis kutuphane
/// kullanmadan tek sayfalik bir calisma kitabi yazar: ilk satir ustbilgi, altinda her kayit bir
/// satir. Metinler satir ici (inlineStr), sayilar sayi, tarihler tarih bicimli sayi olarak yazilir.
/// </summary>
public static class XlsxTableWriter
{
    private static readonly XNamespace M = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
    private static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    private static readonly XNamespace PR = "http://schemas.openxmlformats.org/package/2006/relationships";
    private static readonly XNamespace CT = "http://schemas.openxmlformats.org/package/2006/content-types";

    private const string SheetPath = "xl/worksheets/sheet1.xml";

    /// <summary>Index in cellXfs of the date style (built-in numFmt 22, "m/d/yy h:mm").</summary>
    private const int DateStyle = 1;

    /// <summary>
    /// Writes one sheet: <paramref name="headers"/> as row 1, then one row per entry of
    /// <paramref name="rows"/>. A null cell is left empty. The returned stream is positioned at 0.
    /// </summary>
    public static MemoryStream Write(
        string sheetName,
        IReadOnlyList<string> headers,
        IEnumerable<IReadOnlyList<object?>> rows)
    {
        var output = new MemoryStream();
        using (var zip = new ZipArchive(output, ZipArchiveMode.Create, leaveOpen: true))
        {
            Add(zip, "[Content_Types].xml", new XElement(CT + "Types",
                new XElement(CT + "Default", new XAttribute("Extension", "rels"),
                    new XAttribute("ContentType", "application/vnd.openxmlformats-package.relationships+xml")),
                new XElement(CT + "Default", new XAttribute("Extension", "xml"),
                    new XAttribute("ContentType", "application/xml")),
                new XElement(CT + "Override", new XAttribute("PartName", "/xl/workbook.xml"),
                    new XAttribute("ContentType", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml")),
                new XElement(CT + "Override", new XAttribute("PartName", "/" + SheetPath),
                    new XAttribute("ContentType", "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml")),
                new XElement(CT + "Override", new XAttribute("PartName", "/xl/styles.xml"),
                    new XAttribute("ContentType", "application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml"))));

            Add(zip, "_rels/.rels", new XElement(PR + "Relationships",
                Relationship("rId1", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument", "xl/workbook.xml")));

            Add(zip, "xl/workbook.xml", new XElement(M + "workbook",
                new XAttribute(XNamespace.Xmlns + "r", R.NamespaceName),
                new XElement(M + "sheets",
                    new XElement(M + "sheet",
                        new XAttribute("name", SheetName(sheetName)),
                        new XAttribute("sheetId", 1),
                        new XAttribute(R + "id", "rId1")))));

            Add(zip, "xl/_rels/workbook.xml.rels", new XElement(PR + "Relationships",
                Relationship("rId1", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet", "worksheets/sheet1.xml"),
                Relationship("rId2", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles", "styles.xml")));

            Add(zip, "xl/styles.xml", Styles());

            var sheetData = new XElement(M + "sheetData");
            sheetData.Add(Row(1, headers.Cast<object?>().ToList()));
            int rowNumber = 2;
            foreach (var row in rows)
                sheetData.Add(Row(rowNumber++, row));

            Add(zip, SheetPath, new XElement(M + "worksheet", sheetData));
        }

        output.Position = 0;
        return output;
    }

    private static XElement Relationship(string id, string type, string target) =>
        new(PR + "Relationship",
            new XAttribute("Id", id),
            new XAttribute("Type", type),
            new XAttribute("Target", target));

    /// <summary>Style 0 is the default; style 1 (<see cref="DateStyle"/>) shows a date and time.</summary>
    private static XElement Styles() =>
        new(M + "styleSheet",
            new XElement(M + "fonts", new XAttribute("count", 1),
                new XElement(M + "font",
                    new XElement(M + "sz", new XAttribute("val", 11)),
                    new XElement(M + "name", new XAttribute("val", "Calibri")))),
            new XElement(M + "fills", new XAttribute("count", 2),
                new XElement(M + "fill", new XElement(M + "patternFill", new XAttribute("patternType", "none"))),
                new XElement(M + "fill", new XElement(M + "patternFill", new XAttribute("patternType", "gray125")))),
            new XElement(M + "borders", new XAttribute("count", 1),
                new XElement(M + "border",
                    new XElement(M + "left"), new XElement(M + "right"), new XElement(M + "top"),
                    new XElement(M + "bottom"), new XElement(M + "diagonal"))),
            new XElement(M + "cellStyleXfs", new XAttribute("count", 1),
                Xf(0, null)),
            new XElement(M + "cellXfs", new XAttribute("count", 2),
                Xf(0, 0),
                Xf(22, 0)),
            new XElement(M + "cellStyles", new XAttribute("count", 1),
                new XElement(M + "cellStyle",
                    new XAttribute("name", "Normal"), new XAttribute("xfId", 0), new XAttribute("builtinId", 0))));

    private static XElement Xf(int numFmtId, int? xfId)
    {
        var xf = new XElement(M + "xf",
            new XAttribute("numFmtId", numFmtId),
            new XAttribute("fontId", 0),
            new XAttribute("fillId", 0),
            new XAttribute("borderId", 0));
        if (xfId is not null) xf.Add(new XAttribute("xfId", xfId.Value));
        if (numFmtId != 0) xf.Add(new XAttribute("applyNumberFormat", 1));
        return xf;
    }

    private static XElement Row(int rowNumber, IReadOnlyList<object?> values)
    {
        var row = new XElement(M + "row", new XAttribute("r", rowNumber));
        for (int i = 0; i < values.Count; i++)
        {
            // Empty cells are simply not written; the reader pads the gap from the "r" reference.
            var cell = Cell(ColumnName(i) + rowNumber.ToString(CultureInfo.InvariantCulture), values[i]);
            if (cell is not null) row.Add(cell);
        }
        return row;
    }

    private static XElement? Cell(string reference, object? value)
    {
        switch (value)
        {
            case null:
                return null;
            case bool b:
                return new XElement(M + "c", new XAttribute("r", reference), new XAttribute("t", "b"),
                    new XElement(M + "v", b ? "1" : "0"));
            case DateTime d:
                return new XElement(M + "c", new XAttribute("r", reference), new XAttribute("s", DateStyle),
                    new XElement(M + "v", d.ToOADate().ToString("R", CultureInfo.InvariantCulture)));
            case double x when double.IsFinite(x):
                return Number(reference, x.ToString("R", CultureInfo.InvariantCulture));
            case float f when float.IsFinite(f):
                return Number(reference, f.ToString("R", CultureInfo.InvariantCulture));
            case decimal m:
                return Number(reference, m.ToString(CultureInfo.InvariantCulture));
            case byte or sbyte or short or ushort or int or uint or long or ulong:
                return Number(reference, Convert.ToString(value, CultureInfo.InvariantCulture)!);
            default:
                return new XElement(M + "c", new XAttribute("r", reference), new XAttribute("t", "inlineStr"),
                    new XElement(M + "is",
                        new XElement(M + "t",
                            new XAttribute(XNamespace.Xml + "space", "preserve"),
                            XmlText(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty))));
        }
    }

    private static XElement Number(string reference, string text) =>
        new(M + "c", new XAttribute("r", reference), new XElement(M + "v", text));

    /// <summary>0 -> "A", 25 -> "Z", 26 -> "AA" (the inverse of the reader's ColumnIndex).</summary>
    private static string ColumnName(int index)
    {
        var name = new StringBuilder();
        for (int n = index + 1; n > 0; n = (n - 1) / 26)
            name.Insert(0, (char)('A' + (n - 1) % 26));
        return name.ToString();
    }

    /// <summary>
    /// Excel refuses a sheet name that is empty, longer than 31 characters or holds one of
    /// : \ / ? * [ ] - those characters become '_' and the name is cut to 31.
    /// </summary>
    private static string SheetName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return "Sheet1";
        var chars = XmlText(name).Select(c => c is ':' or '\\' or '/' or '?' or '*' or '[' or ']' ? '_' : c).ToArray();
        var clean = new string(chars);
        return clean.Length > 31 ? clean[..31] : clean;
    }

    /// <summary>Drops characters XML cannot carry (control characters, lone surrogates).</summary>
    private static string XmlText(string text)
    {
        var sb = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (XmlConvert.IsXmlChar(c))
                sb.Append(c);
            else if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], c))
                sb.Append(c).Append(text[++i]);
        }
        return sb.ToString();
    }

    private static void Add(ZipArchive zip, string path, XElement root)
    {
        var entry = zip.CreateEntry(path, CompressionLevel.Optimal);
        using var stream = entry.Open();
        new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), root).Save(stream, SaveOptions.DisableFormatting);
    }
}
