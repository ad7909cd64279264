namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// 3x3 rotation block of a <see cref="HomogeneousTransformationMatrix"/>; Rrc is row r, column c.
/// </summary>
public readonly struct RotationMatrix
{
    public RotationMatrix(
        double r11, double r12, double r13,
        double r21, double r22, double r23,
        double r31, double r32, double r33)
    {
        R11 = r11; R12 = r12; R13 = r13;
        R21 = r21; R22 = r22; R23 = r23;
        R31 = r31; R32 = r32; R33 = r33;
    }

    public double R11 { get; }
    public double R12 { get; }
    public double R13 { get; }
    public double R21 { get; }
    public double R22 { get; }
    public double R23 { get; }
    public double R31 { get; }
    public double R32 { get; }
    public double R33 { get; }
}
