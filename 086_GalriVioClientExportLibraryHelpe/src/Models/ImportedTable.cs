namespace GalriVio.Client.ExportLibrary.Models;

/// <summary>
/// A table read from an imported file: the sheet (or file) name, the column headers from its first
/// row and the data rows below it, each cell as text (null where the cell was empty).
/// </summary>
public sealed record ImportedTable(
    string SheetName,
    IReadOnlyList<string> Headers,
    IReadOnlyList<IReadOnlyList<string?>> Rows);
