/*
 * Checks the robot planning behind the 3D preview. A two-waypoint movement plans for fr5 with no
 * error, a positive duration and frames. For three robot models, the last pose of the model's
 * forward chain must lie within 2 mm of the position from that driver's own forward kinematics. A
 * second test checks that roll survives a round trip through a rotation pitched to -90 degrees.
 */
using GalriVio.Client.RoboticsLibrary.Abstractions.Models;
using GalriVio.Client.RoboticsLibrary.DobotLibrary.Services;
using GalriVio.Client.RoboticsLibrary.FairinoLibrary.Services;
using GalriVio.Client.RoboticsLibrary.KukaLibrary.Services;
using GalriVio.Client.RoboticsLibrary.RobotModelLibrary.Models;
using GalriVio.Client.RoboticsLibrary.Services;

namespace GalriVio.Tests.Robotics;

public class GlambotScenePlannerTests
{
    [Fact]
    public async Task The_3D_preview_plans_an_FR5_movement_on_models_whose_TCP_follows_each_driver()
    {
        var movement = new RobotMovement("sweep", "Sweep",
            [new JointWaypoint([10, -20, 30, 0, -90, 0]), new JointWaypoint([40, -30, 60, 10, -80, 5])]);
        var table = new RobotMovementTable { Movements = [movement] };

        var plan = await GlambotScenePlanner.PlanAsync("fr5", table, movement, CancellationToken.None);

        Assert.Null(plan.Error);
        Assert.True(plan.TotalSeconds > 0);
        Assert.NotEmpty(plan.Frames);

        // The last of each model's chain poses is its TCP, where the driver's own kinematics put its point.
        double[][] joints = [[0, 0, 0, 0, 0, 0, 0], [10, -20, 30, 0, -90, 0, 15], [-45, 60, -100, 30, 45, -120, 90]];
        (RobotModel Model, Func<double[], CartesianPose> Forward)[] robots =
            [(RobotModel.Fr5, Fr5Kinematics.Forward), (RobotModel.Nova5, Nova5Kinematics.Forward), (RobotModel.Iiwa14, Iiwa14Kinematics.Forward)];
        foreach (var (model, forward) in robots)
            foreach (var q in joints)
            {
                var tcp = model.ForwardChain(q)[^1].PositionMm;
                var driver = forward(q).PositionMm;
                // This is the Euclidean distance over x, y and z in millimetres. For example,
                // offsets of 1, 1 and 1 give about 1.73, which passes.
                var distance = Math.Sqrt(Enumerable.Range(0, 3).Sum(i => (tcp[i] - driver[i]) * (tcp[i] - driver[i])));
                Assert.True(distance < 2, $"{model.Key} at {string.Join(",", q)}: TCP {string.Join(",", tcp)} is {distance:F1} mm from {string.Join(",", driver)}");
            }
    }

    [Fact]
    public void A_rotation_pitched_to_minus_90_degrees_reads_back_with_its_roll()
    {
        // At -90 pitch, roll and yaw cannot be told apart from the rotation alone. This checks
        // that the whole 30 degrees comes back as roll with yaw 0.
        var rpy = CartesianPose.RpyDegreesFromRotation(CartesianPose.RotationFromRpyDegrees(30, -90, 0));

        // The last argument is the precision: six decimal places.
        Assert.Equal(30, rpy[0], 6);
        Assert.Equal(-90, rpy[1], 6);
        Assert.Equal(0, rpy[2], 6);
    }
}
