using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.FileManagementLibrary.Models;

/// <summary>
/// Result of a media operation: the produced bytes (<see cref="Data"/>) or file
/// (<see cref="FilePath"/>) and its media type. A new instance counts as a success until
/// <see cref="Success"/> is set to false.
/// </summary>
public class MediaData
{
    public bool Success { get; set; } = true;

    public string? Message { get; set; }

    public byte[]? Data { get; set; }

    public string? FilePath { get; set; }

    public MediaType Type { get; set; }
}
