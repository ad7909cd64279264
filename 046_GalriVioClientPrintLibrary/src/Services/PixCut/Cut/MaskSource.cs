namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Kesim maskesinin neyden çıkarıldığı.
/// </summary>
public enum MaskSource
{
    /// <summary>Görselin saydamlığı.</summary>
    Alpha,

    /// <summary>Kenarlardan okunan düz, renkli zemin.</summary>
    BackgroundColor,

    /// <summary>Beyaz (eşiğin üstünde açık) zemin.</summary>
    WhiteBackground,
}
