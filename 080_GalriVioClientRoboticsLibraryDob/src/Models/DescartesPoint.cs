namespace GalriVio.Client.RoboticsLibrary.DobotLibrary.Models;

/// <summary>Kartezyen bir poz: konum (mm) ve dönüş (derece).</summary>
public class DescartesPoint
{
    public double x;
    public double y;
    public double z;
    public double rx;
    public double ry;
    public double rz;

    /// <summary>Komut argümanı biçimi: <c>x,y,z,rx,ry,rz</c> (sabit kültür).</summary>
    public override string ToString()
        => string.Join(",", new[] { x, y, z, rx, ry, rz }.Select(v => v.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture)));
}
