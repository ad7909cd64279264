using GalriVio.Client.FileManagementLibrary.Enums;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.UserDataLibrary.Core.Enums;

namespace GalriVio.Client.FileManagementLibrary.Models.Entities;

/// <summary>
/// A file kept in the local disk cache and synced with the cloud: where it lies on disk, where it
/// came from, its remote URL, size and hash, and its descriptive fields. Each concrete file kind
/// (audio, image, video) supplies its own cloud DTO.
/// </summary>
public abstract class FileLocalEntity : CloudSyncableObject
{
    public string? FileName { get; set; }

    /// <summary>Absolute path of the cached file on this device.</summary>
    public string? LocalPath { get; set; }

    /// <summary>Path (or name) of the source the file was imported from.</summary>
    public string? OriginalPath { get; set; }

    /// <summary>Where the file can be downloaded from once it is uploaded.</summary>
    public string? RemoteUrl { get; set; }

    public string? FileExtension { get; set; }

    public string? MimeType { get; set; }

    /// <summary>Size of the cached file in bytes.</summary>
    public long FileBytesSize { get; set; }

    /// <summary>SHA-256 of the source file, used with its size to find duplicates.</summary>
    public string? LocalSha256Hash { get; set; }

    /// <summary>Size of the source file in bytes.</summary>
    public long LocalOriginalFileSizeBytes { get; set; }

    public DateTime CreatedAt { get; set; }

    public DateTime UpdatedAt { get; set; }

    public DateTime LastAccessedAt { get; set; }

    public FileStatus Status { get; set; }

    public string? Metadata { get; set; }

    public List<string> Tags { get; set; } = new();

    public string? Title { get; set; }

    public string? Author { get; set; }

    public string? Description { get; set; }

    public FileType FileType { get; set; }

    /// <summary>
    /// The bytes of the cached file, or null when it is missing or cannot be read.
    /// </summary>
    public byte[]? GetFileBytes()
    {
        try
        {
            return FileHelper.Exists(LocalPath) ? FileHelper.ReadAllBytes(LocalPath) : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>The cloud DTO that carries this file's data.</summary>
    public abstract object GetDtoModel();
}
