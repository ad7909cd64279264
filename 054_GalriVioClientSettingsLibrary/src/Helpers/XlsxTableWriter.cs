/*
 * Passes the sheet name, headers and rows unchanged to the export library's XlsxTableWriter.Write
 * and returns that call's memory stream.
 */
namespace GalriVio.Client.SettingsLibrary.Helpers;

/// <summary>Eski API — <see cref="GalriVio.Client.ExportLibrary.Helpers.XlsxTableWriter"/>.</summary>
[Obsolete("GalriVio.Client.ExportLibrary.Helpers.XlsxTableWriter kullanin (ayni imza).")]
public static class XlsxTableWriter
{
    public static MemoryStream Write(
        string sheetName,
        IReadOnlyList<string> headers,
        IEnumerable<IReadOnlyList<object?>> rows)
        => GalriVio.Client.ExportLibrary.Helpers.XlsxTableWriter.Write(sheetName, headers, rows);
}
