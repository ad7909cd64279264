namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// A point or direction in 3D (x, y, z), in metres for the manipulator frames.
/// </summary>
public readonly struct TranslationMatrix
{
    public TranslationMatrix(double x, double y, double z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public double X { get; }
    public double Y { get; }
    public double Z { get; }

    /// <summary>Euclidean length.</summary>
    public double Magnitude => Math.Sqrt((X * X) + (Y * Y) + (Z * Z));

    /// <summary>
    /// The same direction with length 1. A zero vector stays zero instead of dividing by zero.
    /// </summary>
    public TranslationMatrix UnitVector
    {
        get
        {
            double m = Magnitude;
            return m < 1e-12 ? default : new TranslationMatrix(X / m, Y / m, Z / m);
        }
    }

    /// <summary>Projection onto the XY plane (Z set to 0).</summary>
    public TranslationMatrix ProjectionXY => new(X, Y, 0);

    public static TranslationMatrix operator +(TranslationMatrix a, TranslationMatrix b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

    public static TranslationMatrix operator -(TranslationMatrix a, TranslationMatrix b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

    public static TranslationMatrix operator *(TranslationMatrix a, double s) => new(a.X * s, a.Y * s, a.Z * s);
}
