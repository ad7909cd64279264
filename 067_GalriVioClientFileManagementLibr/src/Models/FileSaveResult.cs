namespace GalriVio.Client.FileManagementLibrary.Models;

/// <summary>
/// Outcome of a save: the path the file was written to, or the exception that stopped the save.
/// </summary>
public sealed record FileSaveResult(string? FilePath, Exception? Exception)
{
    /// <summary>True when the save ended without an exception.</summary>
    public bool IsSuccessful => Exception is null;
}
