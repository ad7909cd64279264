namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

using System;

/// <summary>
/// Speed limits for trajectories: joint speed (global or per joint),
/// TCP speed and controller sample period.
/// </summary>
public sealed class TrajectoryLimits
{
    /// <param name="perJointSpeedDegPerS">Per-joint speed limits (degrees/s);
    /// joints beyond the array use <paramref name="maxJointSpeedDegPerS"/>.</param>
    public TrajectoryLimits(double maxJointSpeedDegPerS, double maxTcpSpeedMmPerS, double samplePeriodS = 0.008, double[] perJointSpeedDegPerS = null)
    {
        // The array is kept by reference and its values are not validated, so later changes by the
        // caller show through JointLimit.
        PerJointSpeedDegPerS = perJointSpeedDegPerS;
        // All three values must be strictly positive. The default sample period of 0.008 s
        // corresponds to 125 Hz.
        if (maxJointSpeedDegPerS <= 0
            || maxTcpSpeedMmPerS <= 0
            || samplePeriodS <= 0)
            throw new ArgumentOutOfRangeException();
        MaxJointSpeedDegPerS = maxJointSpeedDegPerS;
        MaxTcpSpeedMmPerS = maxTcpSpeedMmPerS;
        SamplePeriodS = samplePeriodS;
    }

    public double MaxJointSpeedDegPerS { get; }
    public double MaxTcpSpeedMmPerS { get; }

    /// <summary>Per-joint limits (degrees/s) or <see langword="null"/> — then all joints
    /// use <see cref="MaxJointSpeedDegPerS"/>.</summary>
    public double[] PerJointSpeedDegPerS { get; }

    /// <summary>Speed limit of joint <paramref name="j"/> (degrees/s).</summary>
    public double JointLimit(int j)
    {
        // Example: with 3 per-joint values and 6 joints, joints 3 to 5 use MaxJointSpeedDegPerS.
        return (PerJointSpeedDegPerS == null || j >= PerJointSpeedDegPerS.Length)
            ? MaxJointSpeedDegPerS
            : PerJointSpeedDegPerS[j];
    }

    /// <summary>Controller sample period in seconds.</summary>
    public double SamplePeriodS { get; }
}
