using GalriVio.Client.ExportLibrary.Models;

namespace GalriVio.Client.ExportLibrary.Helpers;

/// <summary>
/// Tablo kurallari: okunan hucre izgarasindan (ilk satir ustbilgi) <see cref="ImportedTable"/>
/// kurar. .xlsx okuyucusu da ayni kurallari kullanir.
/// </summary>
public static class CsvTableReader
{
    /// <summary>
    /// The first row gives the headers (trimmed, an empty cell becomes ""). Rows with no
    /// non-blank cell are dropped; every other row is padded with null up to the header count.
    /// An empty grid gives a table with no headers and no rows.
    /// </summary>
    public static ImportedTable Build(string sheetName, List<List<string?>> grid)
    {
        if (grid.Count == 0)
            return new ImportedTable(sheetName, Array.Empty<string>(), Array.Empty<IReadOnlyList<string?>>());

        var headers = grid[0].Select(h => h?.Trim() ?? string.Empty).ToArray();

        var rows = new List<IReadOnlyList<string?>>();
        foreach (var cells in grid.Skip(1))
        {
            if (cells.All(string.IsNullOrWhiteSpace)) continue;

            var row = new List<string?>(Math.Max(cells.Count, headers.Length));
            row.AddRange(cells);
            while (row.Count < headers.Length) row.Add(null);
            rows.Add(row);
        }

        return new ImportedTable(sheetName, headers, rows);
    }
}
