/*
 * Holds the outcome of one point-capture attempt. Success requires both Failure None and a
 * non-null Point. ToString prints either the failure kind and message, or the captured joint
 * values.
 */
namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// Bir nokta yakalama girişiminin sonucu.
/// </summary>
public sealed class PointCaptureResult
{
    public PointCaptureResult(JointWaypoint point, PointCaptureFailure failure, string message)
    {
        Point = point;
        Failure = failure;
        Message = message;
    }

    public bool Success => Failure == PointCaptureFailure.None && Point != null;
    public JointWaypoint Point { get; }
    public PointCaptureFailure Failure { get; }
    public string Message { get; }

    public override string ToString()
    {
        if (!Success)
        {
            return $"{Failure}: {Message}";
        }
        return "Yakalandı: [" + string.Join(", ", Point.Joints) + "]";
    }
}
