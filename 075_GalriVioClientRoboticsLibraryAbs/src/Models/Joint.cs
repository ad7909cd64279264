namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

/// <summary>
/// One joint of a <see cref="SerialManipulator"/>: its DH link, limits, per-frame speed limits and
/// the actual/target state the motion loop works with. Angles are in degrees unless a name says
/// radian; lengths in metres.
/// </summary>
public class Joint
{
    private bool _hasActual;

    /// <param name="index">Position in the chain (0 = base joint).</param>
    /// <param name="minRadian">Lower joint limit (radians).</param>
    /// <param name="maxRadian">Upper joint limit (radians).</param>
    /// <param name="initialAngleRadian">Angle the joint starts with before any feedback (radians).</param>
    /// <param name="maxJointAngleVelocityDegreePerFrame">Largest step one motion-loop frame may command (degrees).</param>
    public Joint(
        int index,
        JointType type,
        DhParameters dh,
        double minRadian,
        double maxRadian,
        double initialAngleRadian,
        DhConvention convention,
        double maxJointAngleVelocityDegreePerFrame)
    {
        Index = index;
        Type = type;
        Dh = dh;
        Convention = convention;
        MinDegree = Units.RadToDeg(minRadian);
        MaxDegree = Units.RadToDeg(maxRadian);
        ActualAngleDegree = Units.RadToDeg(initialAngleRadian);
        TargetAngleDegree = ActualAngleDegree;
        MaxJointAngleVelocityDegreePerFrame = maxJointAngleVelocityDegreePerFrame;
        // Full speed is reached in 10 frames (0.5 s at 20 fps).
        MaxJointAngleAccelerationDegreePerFrame = maxJointAngleVelocityDegreePerFrame / 10.0;
        ActualWorldTransform = HomogeneousTransformationMatrix.Identity;
    }

    public int Index { get; }
    public JointType Type { get; }
    public DhParameters Dh { get; }
    public DhConvention Convention { get; }

    public double MinDegree { get; }
    public double MaxDegree { get; }

    public double MaxJointAngleVelocityDegreePerFrame { get; }
    /// <summary>Largest change of the per-frame step from one frame to the next (degrees).</summary>
    public double MaxJointAngleAccelerationDegreePerFrame { get; }

    /// <summary>Last angle read from the controller.</summary>
    public double ActualAngleDegree { get; private set; }
    public double ActualAngleRadian => Units.DegToRad(ActualAngleDegree);
    /// <summary>Change of the actual angle between the last two feedback updates (degrees).</summary>
    public double ActualVelocityDegree { get; private set; }

    /// <summary>Angle last set by target forward kinematics.</summary>
    public double TargetAngleDegree { get; private set; }
    /// <summary>Per-frame step last commanded (degrees).</summary>
    public double TargetVelocityDegree { get; set; }

    /// <summary>Milliseconds since the joint started moving; drives the speed ramp.</summary>
    public double RampStartMillis { get; set; }
    /// <summary>Speed scale (0..1) applied during ramp-up and near the target.</summary>
    public double RampFactor { get; set; } = 1;
    public double ErrorIntegral { get; set; }

    /// <summary>This joint's frame in world coordinates, from the actual angles.</summary>
    public HomogeneousTransformationMatrix ActualWorldTransform { get; private set; }

    /// <summary>
    /// Link transform from the previous frame to this joint's frame for the given joint angle
    /// (radians), standard DH: Rz(θ + θ₀)·Tz(d)·Tx(a)·Rx(α).
    /// </summary>
    public HomogeneousTransformationMatrix CalculateTransformMatrix(double jointAngleRadian)
    {
        double th = Dh.Theta + jointAngleRadian;
        double ct = Math.Cos(th), st = Math.Sin(th);
        double ca = Math.Cos(Dh.Alpha), sa = Math.Sin(Dh.Alpha);
        return new HomogeneousTransformationMatrix(
            ct, -st * ca, st * sa, Dh.A * ct,
            st, ct * ca, -ct * sa, Dh.A * st,
            0, sa, ca, Dh.D,
            0, 0, 0, 1);
    }

    /// <summary>
    /// Stores the actual angle (degrees) and returns this joint's world frame, given the previous
    /// joint's world frame.
    /// </summary>
    public HomogeneousTransformationMatrix SetActualState(double angleDegree, HomogeneousTransformationMatrix parentWorldTransform)
    {
        // The first feedback has no previous reading, so it reports no motion.
        ActualVelocityDegree = _hasActual ? angleDegree - ActualAngleDegree : 0;
        _hasActual = true;
        ActualAngleDegree = angleDegree;
        ActualWorldTransform = parentWorldTransform * CalculateTransformMatrix(Units.DegToRad(angleDegree));
        return ActualWorldTransform;
    }

    /// <summary>
    /// Stores the target angle (degrees) and returns this joint's world frame for it, given the
    /// previous joint's target world frame.
    /// </summary>
    public HomogeneousTransformationMatrix SetTargetState(double angleDegree, HomogeneousTransformationMatrix parentWorldTransform)
    {
        TargetAngleDegree = angleDegree;
        return parentWorldTransform * CalculateTransformMatrix(Units.DegToRad(angleDegree));
    }
}
