using System.IO;
using SkiaSharp;

namespace GalriVio.Client.ImageProcessorLibrary.Interfaces;

/// <summary>
/// Read-only view of an image file stored on disk.
/// </summary>
public interface IImageFile
{
    SKImage GetImage();

    string? LocalPath
    {
        get;
        set;
    }

    /// <summary>
    /// Null when no local file exists. The implementations here return the same cached stream on
    /// every call.
    /// </summary>
    public FileStream? GetReadStream();
}
