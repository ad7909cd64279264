namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// A link's collision volume for <see cref="SelfCollisionModel"/>: a cylinder of radius
/// <see cref="RadiusMm"/> around the segment <see cref="P0"/>–<see cref="P1"/> (mm, in the frame
/// of link <see cref="LinkIndex"/>).
/// </summary>
public sealed class CylinderCollider
{
    public CylinderCollider(string name, int linkIndex, double[] p0, double[] p1, double radiusMm)
    {
        Name = name;
        LinkIndex = linkIndex;
        P0 = p0;
        P1 = p1;
        RadiusMm = radiusMm;
    }

    /// <summary>Name shown in collision messages.</summary>
    public string Name { get; }
    /// <summary>Index into the link frames the model's frame function returns.</summary>
    public int LinkIndex { get; }
    public double[] P0 { get; }
    public double[] P1 { get; }
    public double RadiusMm { get; }
}
