using System.Collections.Generic;
using GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;
using GalriVio.Client.RoboticsLibrary.Abstractions.Models;

namespace GalriVio.Client.RoboticsLibrary.Models;

/// <summary>
/// Hardcoded factory default joint sequences for the booth movements.
/// </summary>
public static class GlambotDefaultSequences
{
    /// <summary>
    /// Photo Booth: an arc around the subject. Joint 1 sweeps in the negative
    /// direction, the arm slows and pauses at the far end, then returns to the start.
    /// </summary>
    public static List<GlambotWaypointSetting> PhotoBoothDefaults() => new()
    {
        new GlambotWaypointSetting(new double[] {  70.7063, -74.9655,  62.8512, 14.894, -80.6398, 3.7973 }, 100, 100),
        new GlambotWaypointSetting(new double[] {   7.015,  -87.775,   62.96,   28.4483, -29.3854, 0.5168 }, 100, 100),
        new GlambotWaypointSetting(new double[] { -75.3088, -91.7202,   2.9505, 97.4997,  66.5146, -0.4935 }, 100, 100),
        new GlambotWaypointSetting(new double[] { -85.7888, -76.0214, -101.8314, 186.9959, 80.2778, -0.3142 }, 20, 20, 10000), // slow and pause
        new GlambotWaypointSetting(new double[] {  70.7063, -74.9655,  62.8512, 14.894, -80.6398, 3.7973 }, 30, 30),
    };

    /// <summary>
    /// Zoom In: the arm pushes straight in, slows and pauses at full depth,
    /// then returns to the start.
    /// </summary>
    public static List<GlambotWaypointSetting> ZoomInDefaults() => new()
    {
        new GlambotWaypointSetting(new double[] {  -89.816,   38.3267,   -8.6067, -38.9303,  90.304,  0 }, 100, 100),
        new GlambotWaypointSetting(new double[] {  -89.8317,  29.813,   -87.5969,  39.0397,  90.3219, -0.005 }, 100, 100),
        new GlambotWaypointSetting(new double[] {  -89.4606, -64.9048,  -47.3267, 106.5808,  90.1789,  0.1942 }, 20, 20, 10000), // slow and pause
        new GlambotWaypointSetting(new double[] {  -89.816,   38.3267,   -8.6067, -38.9303,  90.304,  0 }, 30, 30),
    };

    /// <summary>
    /// Half-Circle Reverse: the arc sweep run the other way, with joint 1 moving
    /// in the positive direction, slowing and pausing at the far end before
    /// returning to the start.
    /// </summary>
    public static List<GlambotWaypointSetting> HalfCircleReverseDefaults() => new()
    {
        new GlambotWaypointSetting(new double[] { -230.5017, -73.1175,  62.8512, 15.5084,  230,      0 }, 100, 100),
        new GlambotWaypointSetting(new double[] { -187.0458, -86.5078,  62.96,   28.4483,  210.2418, 0 }, 100, 100),
        new GlambotWaypointSetting(new double[] {  -84.4208, -91.7202,   2.9505, 90.7221,  105.1882, 0 }, 100, 100),
        new GlambotWaypointSetting(new double[] {  -75.9248, -76.0214, -101.8314, 186.9959, 80.2778, 0 }, 20, 20, 10000), // slow and pause
        new GlambotWaypointSetting(new double[] { -230.5017, -73.1175,  62.8512, 15.5084,  230,      0 }, 30, 30),
    };

    /// <summary>
    /// Zig-Zag: from the start (A) the arm swings back and forth between the
    /// corner (C) and the far side (B), makes a slowed-down final pass with a
    /// pause at C, then returns to A.
    /// </summary>
    public static List<GlambotWaypointSetting> ZigZagDefaults()
    {
        // The same arrays are reused for several waypoints. Each waypoint still owns its joints,
        // because the constructor copies them through Normalize, so editing one waypoint does not
        // move the others.
        var start = new double[] { 24.3597, -96.184, 14.2688, 86.193, -35.1728, -0.0099 };
        var sweepB = new double[] { -120.525, -100.8472, 25.9479, 70.7559, 129.6917, 0.4848 };
        var cornerC = new double[] { -37.6345, -110.4066, 53.9527, 56.9236, 30.4437, 0.2306 };
        return new List<GlambotWaypointSetting>
        {
            new(start, 100, 100),    // A
            new(cornerC, 100, 100),  // C
            new(sweepB, 100, 100),   // B
            new(cornerC, 100, 100),  // C
            new(sweepB, 20, 100, 500),     // B
            new(cornerC, 20, 100, 10000),  // C - pause
            new(start, 20, 100),     // A - sped-down reset
        };
    }

    /// <summary>Factory default waypoints for a movement, used to seed sessions and library entries.</summary>
    public static List<GlambotWaypointSetting> DefaultWaypoints(MovementType movement) => movement switch
    {
        MovementType.ZoomIn => ZoomInDefaults(),
        MovementType.HalfCircleReverse => HalfCircleReverseDefaults(),
        MovementType.ZigZag => ZigZagDefaults(),
        _ => PhotoBoothDefaults(),
    };

    /// <summary>Builds a joint trajectory from waypoint settings, applying an optional fine-tune offset per joint.</summary>
    public static GlambotSequence Build(
        IReadOnlyList<GlambotWaypointSetting> waypoints,
        int[]? offsets = null,
        int? speedFactor = 100,
        int? cp = 100)
    {
        // A null list yields an empty trajectory rather than an exception.
        var trajectory = new List<JointWaypoint>(waypoints?.Count ?? 0);

        if (waypoints is not null)
        {
            foreach (var waypoint in waypoints)
            {
                // Null entries are skipped, so the trajectory can hold fewer points than the input
                // list.
                if (waypoint is null) continue;

                // Joints is settable, so it is normalized again here. The result is always six
                // values, each clamped to ±360, with non-finite values set to 0.
                var j = GlambotWaypointSetting.Normalize(waypoint.Joints);
                var tuned = new double[j.Length];
                // Offsets are added after clamping, so a tuned angle can end up outside the ±360
                // range: 355 with an offset of 10 gives 365. Missing offsets count as 0, and
                // offsets beyond the sixth are ignored because tuned always has six entries.
                for (var i = 0; i < tuned.Length; i++)
                    tuned[i] = j[i] + ((offsets is not null && i < offsets.Length) ? offsets[i] : 0);

                trajectory.Add(new JointWaypoint(tuned, waypoint.SpeedJ, waypoint.AccJ, waypoint.DwellMs));
            }
        }

        // speedFactor and cp are passed through exactly as given, including null.
        return new GlambotSequence(trajectory, speedFactor, cp);
    }

    /// <summary>Builds the factory default trajectory for a movement.</summary>
    public static GlambotSequence For(MovementType movement, int[]? offsets = null) =>
        Build(DefaultWaypoints(movement), offsets, 100, 100);
}
