namespace GalriVio.Client.CaptureLibrary.Models
{
    /// <summary>
    /// Прямоугольник в нормированных координатах [0.0 ... 1.0].
    /// </summary>
    public readonly record struct NormalizedRect(double X, double Y, double Width, double Height);
}
