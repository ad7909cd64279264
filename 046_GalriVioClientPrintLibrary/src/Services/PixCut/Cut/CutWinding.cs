namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Yolun dönüş yönü, görsel koordinatlarında (y aşağı) bakıldığı gibi.
/// </summary>
public enum CutWinding
{
    Clockwise,
    CounterClockwise,
}
