using System.Collections.Generic;
using GalriVio.Client.RoboticsLibrary.Abstractions.Models;

namespace GalriVio.Client.RoboticsLibrary.Models;

/// <summary>
/// A ready-to-send joint trajectory: the ordered waypoints plus the speed factor
/// and CP value that apply to the whole move.
/// </summary>
public sealed record GlambotSequence(
    IReadOnlyList<JointWaypoint> Waypoints,
    int? SpeedFactor,
    int? Cp);
