namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Şişirme/aşındırma çekirdeğinin biçimi. Ellipse = yarıçap kadar Öklid uzaklığı (daire).
/// </summary>
public enum KernelShape
{
    Ellipse,
}
