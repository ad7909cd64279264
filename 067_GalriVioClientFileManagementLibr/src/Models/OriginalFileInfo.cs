namespace GalriVio.Client.FileManagementLibrary.Models;

/// <summary>
/// Describes the source file an import was made from: where it was, its SHA-256 hash and its
/// size in bytes.
/// </summary>
public class OriginalFileInfo
{
    public string? OriginalPath { get; set; }

    public string? ShaHash { get; set; }

    public long OriginalFileSizeBytes { get; set; }
}
