/*
 * Holds a row-major mask of width times height bytes, where the indexer counts only a byte of
 * exactly 255 as foreground, so any other value reads as background.
 */
namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Satır satır ikili maske: 255 = şekil (ön plan), 0 = zemin.
/// </summary>
public sealed class BinaryMask
{
    public BinaryMask(int width, int height) : this(width, height, new byte[width * height])
    {
    }

    public BinaryMask(int width, int height, byte[] data)
    {
        if (data.Length != width * height)
            throw new ArgumentException($"Maske {width}x{height} icin {width * height} bayt olmali, gelen {data.Length}", nameof(data));
        Width = width;
        Height = height;
        Data = data;
    }

    public int Width { get; }
    public int Height { get; }
    public byte[] Data { get; }

    /// <summary>
    /// Pixel (x, y) is at index y * Width + x; in a 4-wide mask, for example, (2, 1) is byte 6.
    /// </summary>
    public bool this[int x, int y] => Data[y * Width + x] == 255;

    public BinaryMask Clone() => new(Width, Height, (byte[])Data.Clone());
}
