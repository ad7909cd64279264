/*
 * Copies a finished TimedJointTrajectory plan into init-only values and formats them as one
 * summary line.
 */
namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

public sealed class TimedMovementReport
{
    public IReadOnlyList<double> SegmentSeconds { get; init; } = Array.Empty<double>();
    public double TotalSeconds { get; init; }
    public double TimeScale { get; init; }
    public double PeakJointSpeedDegPerS { get; init; }
    public double PeakTcpSpeedMmPerS { get; init; }
    public int PlanPasses { get; init; }

    public IReadOnlyList<double> RequestedSegmentSeconds { get; init; } = Array.Empty<double>();

    public static TimedMovementReport From(TimedJointTrajectory plan)
        => new()
        {
            TotalSeconds = plan.TotalSeconds,
            TimeScale = plan.TimeScale,
            PeakJointSpeedDegPerS = plan.PeakJointSpeed,
            PeakTcpSpeedMmPerS = plan.PeakTcpSpeed,
            SegmentSeconds = plan.SegmentSeconds,
            PlanPasses = plan.PlanPasses,
            RequestedSegmentSeconds = plan.RequestedSegmentSeconds
        };

    /// <summary>
    /// Segments print in milliseconds; one planned more than 0.1% longer than requested prints as
    /// requested→planned, so 0.8 s stretched to 1.0 s shows 800→1000. A missing requested entry
    /// counts as unchanged, and the overall-scale note appears only when TimeScale exceeds 1.001.
    /// </summary>
    public override string ToString()
    {
        var segs = new System.Text.StringBuilder();
        for (int i = 0; i < SegmentSeconds.Count; i++)
        {
            if (i > 0) segs.Append(", ");
            double req = i < RequestedSegmentSeconds.Count ? RequestedSegmentSeconds[i] : SegmentSeconds[i];
            segs.Append(SegmentSeconds[i] > req * 1.001
                ? $"{req * 1000:F0}→{SegmentSeconds[i] * 1000:F0}"
                : $"{SegmentSeconds[i] * 1000:F0}");
        }
        return $"{TotalSeconds:F2} sn [segment ms: {segs}]{(TimeScale > 1.001 ? $" (hız sınırı: toplam {TimeScale:F2} kat)" : "")}, tepe eklem {PeakJointSpeedDegPerS:F0}°/s, kamera {PeakTcpSpeedMmPerS:F0} mm/s";
    }
}
