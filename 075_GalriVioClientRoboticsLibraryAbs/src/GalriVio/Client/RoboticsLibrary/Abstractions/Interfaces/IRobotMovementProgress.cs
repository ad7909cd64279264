using GalriVio.Client.RoboticsLibrary.Abstractions.Models;

namespace GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;

/// <summary>
/// Hareket ilerlemesini (başladı / noktaya ulaştı / bitti / başarısız) bildiren sürücüler.
/// </summary>
public interface IRobotMovementProgress
{
    event EventHandler<MovementProgressEventArgs>? MovementProgress;
}
