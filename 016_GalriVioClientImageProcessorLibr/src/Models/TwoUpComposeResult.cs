namespace GalriVio.Client.ImageProcessorLibrary.Models;

/// <summary>
/// Encoded bytes + geometry of a two-up composite image.
/// </summary>
public sealed class TwoUpComposeResult(byte[] bytes, int width, int height)
{
    /// <summary>
    /// Holds the array passed in, not a copy, so later changes by the caller show through.
    /// </summary>
    public byte[] Bytes { get; } = bytes;

    /// <summary>Width in pixels of the composited image.</summary>
    public int Width { get; } = width;

    /// <summary>Height in pixels of the composited image.</summary>
    public int Height { get; } = height;
}
