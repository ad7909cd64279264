/*
 * Runs MovementValidator on a made-up six-axis profile with every joint limited to -170 to 170
 * degrees and set speed limits. A waypoint out of range must be reported with its point, joint and
 * limit, and a movement with no points must be refused. The profile's forward kinematics throw if
 * called.
 */
using GalriVio.Client.RoboticsLibrary.Abstractions.Models;

namespace GalriVio.Tests.Robotics;

public class MovementValidatorTests
{
    private static RobotKinematicsProfile SixAxisProfile() => new(
        "test-arm",
        _ => throw new InvalidOperationException("not reached"),
        Enumerable.Range(0, 6).Select(_ => new[] { -170.0, 170.0 }).ToArray(),
        new TrajectoryLimits(maxJointSpeedDegPerS: 180, maxTcpSpeedMmPerS: 1000));

    [Fact]
    public async Task Waypoint_beyond_a_joint_limit_is_an_error_naming_that_joint()
    {
        var movement = new RobotMovement("m1", "Sweep", new[]
        {
            new JointWaypoint(new double[] { 0, 0, 0, 0, 0, 0 }),
            new JointWaypoint(new double[] { 0, 175, 0, 0, 0, 0 }),
        });

        var result = await MovementValidator.ValidateAsync(movement, movement.WithSpeedApplied(), SixAxisProfile(),
            target: null, roll: 0, new LookAtOptions(), lookAtMaxStepDeg: 5, timed: false);

        // Joint 1 of point 1 is at 175, beyond 170, so the one error carries point index 1, joint
        // index 1 and limit 170. Single also proves no other error was raised.
        var issue = Assert.Single(result.Issues, i => i.IsError);
        Assert.Equal(MovementIssueKind.JointLimit, issue.Kind);
        Assert.Equal(1, issue.PointIndex);
        Assert.Equal(1, issue.JointIndex);
        Assert.Equal(170, issue.Limit);
    }

    [Fact]
    public async Task Movement_without_points_is_refused()
    {
        // The movement is built with no waypoints at all.
        var movement = new RobotMovement("m2", "Empty");

        var result = await MovementValidator.ValidateAsync(movement, movement.WithSpeedApplied(), SixAxisProfile(),
            target: null, roll: 0, new LookAtOptions(), lookAtMaxStepDeg: 5, timed: false);

        Assert.Contains(result.Issues, i => i.IsError && i.Kind == MovementIssueKind.PointCount);
    }
}
