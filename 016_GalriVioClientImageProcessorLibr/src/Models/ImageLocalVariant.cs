using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.ImageProcessorLibrary.Interfaces;
using SkiaSharp;
using System;
using System.IO;
using System.Text.Json.Serialization;
using GalriVio.UserDataLibrary.Core.Models.Dto;


namespace GalriVio.Client.ImageProcessorLibrary.Models;

/// <summary>
/// Local variant of a processed image. Holds non-picture info about a variant —
/// the picture itself lives both on disk (<see cref="LocalPath"/>) and remotely
/// (<see cref="RemoteUrl"/>).
/// </summary>
public class ImageLocalVariant : IImageFile
{
    /// <summary>
    /// Opened lazily by GetReadStream and reused afterwards. It is excluded from JSON, so a
    /// deserialized variant always starts without an open stream.
    /// </summary>
    [JsonIgnore] private FileStream? fileStream = null;

    /// <summary>Variant name built from the variant type and its dimensions.</summary>
    public string Name => $"{VariantType.ToString().ToLower()}_{Width}x{Height}";

    public ImageVariantType VariantType
    {
        get;
        set;
    }

    public uint Width
    {
        get;
        set;
    }

    public uint Height
    {
        get;
        set;
    }

    /// <summary>
    /// Local on-disk path for this variant.
    /// </summary>
    public string? LocalPath
    {
        get;
        set;
    }

    /// <summary>
    /// Remote (cloud) URL for this variant.
    /// </summary>
    public string? RemoteUrl
    {
        get;
        set;
    }

    public long FileSizeBytes
    {
        get;
        set;
    }

    public MediaQuality Quality
    {
        get;
        set;
    }

    public DateTime CreatedAt
    {
        get;
        // Defaults to when this object was created. The entity's mapping code overwrites it with
        // the server's or source variant's value.
        set;
    } = DateTime.UtcNow;

    /// <summary>
    /// Decode this variant's local file into an <see cref="SKImage"/>.
    /// </summary>
    public SKImage GetImage()
    {
        // Reads the whole file into memory before decoding. The bitmap is disposed on return, so
        // only the SKImage goes back to the caller.
        using var bitmap = SKBitmap.Decode(GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.ReadAllBytes(LocalPath));
        return SKImage.FromBitmap(bitmap);
    }
    
    public FileStream? GetReadStream()
    {
        // While it is still open, every call hands back the same stream, rewound to its start.
        // Once a caller has disposed it, a new one is opened.
        if (fileStream != null && fileStream.CanRead)
        {
            fileStream.Position = 0;
            return fileStream;
        }

        if (!string.IsNullOrEmpty(LocalPath) && GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.Exists(LocalPath))
        {
            fileStream = GalriVio.Client.FileManagementLibrary.Helpers.FileHelper.OpenRead(LocalPath);
            return fileStream;
        }

        // Null when LocalPath is empty or the file does not exist.
        return null;
    }
}
