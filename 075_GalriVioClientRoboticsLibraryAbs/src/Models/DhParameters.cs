namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Denavit–Hartenberg parameters of one link: link length <see cref="A"/> and offset
/// <see cref="D"/> in metres, twist <see cref="Alpha"/> and joint-angle offset
/// <see cref="Theta"/> in radians.
/// </summary>
public readonly struct DhParameters
{
    public DhParameters(double a, double alpha, double d, double theta)
    {
        A = a;
        Alpha = alpha;
        D = d;
        Theta = theta;
    }

    public double A { get; }
    public double Alpha { get; }
    public double D { get; }
    public double Theta { get; }
}
