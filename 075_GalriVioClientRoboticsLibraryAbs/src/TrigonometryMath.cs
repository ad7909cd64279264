namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Angles are in radians. The result is NaN when the sides cannot form a triangle.
/// </summary>
public static class TrigonometryMath
{
    /// <summary>
    /// cos(θ) = (a² + b² − c²) / (2·a·b) — kenarlarından açı bulma (radyan)
    /// </summary>
    public static double CosinusTheoremFindAngle(double a, double b, double c) =>
        Math.Acos((a * a + b * b - c * c) / (2 * a * b));
}
