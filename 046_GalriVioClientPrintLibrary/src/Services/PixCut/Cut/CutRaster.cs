namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Kesim yolunun çıkarıldığı görsel: satır satır RGBA (premultiply edilmemiş), piksel başına
/// 4 bayt.
/// </summary>
public sealed class CutRaster
{
    public CutRaster(int width, int height, byte[] data)
    {
        if (data.Length != width * height * 4)
            throw new ArgumentException($"RGBA {width}x{height} icin {width * height * 4} bayt olmali, gelen {data.Length}", nameof(data));
        Width = width;
        Height = height;
        Data = data;
    }

    public int Width { get; }
    public int Height { get; }
    public byte[] Data { get; }
}
