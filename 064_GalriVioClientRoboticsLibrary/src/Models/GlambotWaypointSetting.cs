using System;
using System.Collections.Generic;

namespace GalriVio.Client.RoboticsLibrary.Models;

/// <summary>
/// One editable waypoint in a Glambot movement: six joint angles plus optional
/// per-waypoint speed/accel and a pause applied once the arm is settled there.
/// </summary>
public sealed class GlambotWaypointSetting
{
    public const int JointCount = 6;
    public const double MinAngle = -360;
    public const double MaxAngle = 360;

    /// <summary>Joint angles in degrees, one per joint.</summary>
    public double[] Joints { get; set; } = new double[JointCount];

    /// <summary>Per-waypoint SpeedJ override; null = default.</summary>
    public int? SpeedJ { get; set; }

    /// <summary>Per-waypoint AccJ override; null = default.</summary>
    public int? AccJ { get; set; }

    /// <summary>Milliseconds to hold once this waypoint is reached (0 = none).</summary>
    public int DwellMs { get; set; }

    public GlambotWaypointSetting() { }

    public GlambotWaypointSetting(double[] joints, int? speedJ = null, int? accJ = null, int dwellMs = 0)
    {
        Joints = Normalize(joints);
        SpeedJ = speedJ;
        AccJ = accJ;
        DwellMs = dwellMs;
    }

    /// <summary>
    /// The constructor normalizes, so the clone gets its own copy of the joint array.
    /// </summary>
    public GlambotWaypointSetting Clone() =>
        new(Joints, SpeedJ, AccJ, DwellMs);

    /// <summary>
    /// Always returns a new six-element array, so the result never aliases the input. Missing
    /// entries become 0, extras are dropped, NaN or infinity becomes 0, and out-of-range values are
    /// clamped, e.g. 400 becomes 360.
    /// </summary>
    public static double[] Normalize(double[]? joints)
    {
        var j = new double[JointCount];
        if (joints is null) return j;

        for (var i = 0; i < JointCount && i < joints.Length; i++)
        {
            var value = joints[i];
            j[i] = double.IsFinite(value) ? Math.Clamp(value, MinAngle, MaxAngle) : 0;
        }

        return j;
    }

    /// <summary>True when the list is non-empty and every waypoint has six finite joint angles within range.</summary>
    public static bool IsValid(IReadOnlyList<GlambotWaypointSetting>? list)
    {
        if (list is null || list.Count == 0) return false;

        foreach (var waypoint in list)
        {
            // This check rejects rather than repairs. A null waypoint, a wrong length or an
            // out-of-range angle fails the whole list, where Build would skip or clamp it.
            if (waypoint?.Joints is null || waypoint.Joints.Length != JointCount)
                return false;

            foreach (var joint in waypoint.Joints)
            {
                if (!double.IsFinite(joint) || joint < MinAngle || joint > MaxAngle)
                    return false;
            }
        }

        return true;
    }
}
