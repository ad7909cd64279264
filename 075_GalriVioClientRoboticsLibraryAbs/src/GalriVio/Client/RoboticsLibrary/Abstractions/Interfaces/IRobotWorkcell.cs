using GalriVio.Client.RoboticsLibrary.Abstractions.Models;

namespace GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;

/// <summary>
/// Hareket düzenleyicinin kullandığı çalışma alanı işlemleri: nokta yakalama, noktaya gitme,
/// bir noktadan oynatma ve nokta tanımı.
/// </summary>
public interface IRobotWorkcell
{
    WorkcellLimits Workcell { get; }

    Task<PointCaptureResult> CaptureCurrentPointAsync(CancellationToken cancellationToken = default);

    Task MoveToMovementPointAsync(RobotMovement movement, int pointIndex, int speedPercent = 20, CancellationToken cancellationToken = default);

    Task PlayFromPointAsync(RobotMovement movement, int fromIndex, int? toIndex = null, int? speedPercent = null, CancellationToken cancellationToken = default);

    PointDescription DescribePoint(double[] joints, double[]? targetMm);
}
