using GalriVio.Client.RoboticsLibrary.Abstractions.Models;

namespace GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;

/// <summary>
/// Hareketi robota göndermeden denetleyen ve zamanlı planını hazırlayan sürücüler.
/// </summary>
public interface IRobotMovementValidator
{
    Task<MovementValidationResult> ValidateMovementAsync(RobotMovement movement, double[]? defaultLookAtTargetMm = null, CancellationToken cancellationToken = default);

    /// <summary>Zamanlı hareketin planı; zamanlı icra kapalıysa ya da hareket zamanlı değilse null.</summary>
    Task<TimedMovementReport?> PrepareMovementAsync(RobotMovement movement, CancellationToken cancellationToken = default);

    TimedMovementReport? LastTimedMovement { get; }
}
