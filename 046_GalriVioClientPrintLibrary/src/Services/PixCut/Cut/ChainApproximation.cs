namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Kontur zincirinin sıkıştırılması: None = her sınır pikseli, Simple = yalnız yön değişen
/// noktalar (CHAIN_APPROX_SIMPLE).
/// </summary>
public enum ChainApproximation
{
    None,
    Simple,
}
