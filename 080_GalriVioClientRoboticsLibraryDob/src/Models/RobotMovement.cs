using GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;

namespace GalriVio.Client.RoboticsLibrary.DobotLibrary.Models;

/// <summary>
/// Eski Dobot hareket tanımı: hareket türü ve sırayla gidilecek kartezyen pozlar
/// (x, y, z mm; rx, ry, rz derece).
/// </summary>
public class RobotMovement
{
    public MovementType Type { get; set; }

    public List<double[]> DescartesPoints { get; set; } = new();
}
