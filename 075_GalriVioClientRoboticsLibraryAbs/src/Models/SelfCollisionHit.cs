namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// The closest pair found by a <see cref="SelfCollisionModel"/> check. A negative
/// <see cref="ClearanceMm"/> means the two parts overlap by that much.
/// </summary>
public sealed class SelfCollisionHit
{
    public SelfCollisionHit(string a, string b, double clearanceMm)
    {
        A = a;
        B = b;
        ClearanceMm = clearanceMm;
    }

    public string A { get; }
    public string B { get; }
    public double ClearanceMm { get; }
}
