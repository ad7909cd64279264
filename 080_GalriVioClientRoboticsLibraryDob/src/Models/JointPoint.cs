namespace GalriVio.Client.RoboticsLibrary.DobotLibrary.Models;

/// <summary>Eklem uzayında bir nokta (derece).</summary>
public class JointPoint
{
    public double j1;
    public double j2;
    public double j3;
    public double j4;
    public double j5;
    public double j6;

    /// <summary>Komut argümanı biçimi: <c>j1,j2,j3,j4,j5,j6</c> (sabit kültür).</summary>
    public override string ToString()
        => string.Join(",", new[] { j1, j2, j3, j4, j5, j6 }.Select(v => v.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture)));
}
