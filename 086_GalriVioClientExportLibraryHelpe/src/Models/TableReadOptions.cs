namespace GalriVio.Client.ExportLibrary.Models;

/// <summary>
/// Options a caller passes to the table readers. The readers take no setting from it yet.
/// </summary>
public sealed class TableReadOptions
{
}
