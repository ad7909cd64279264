namespace GalriVio.Client.RoboticsLibrary.Abstractions.Models;

using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Base class for serial manipulators: joint chain, forward kinematics
/// (<see cref="CalculateActualForwardKinematics"/>) and controller commands
/// (<see cref="ServoP"/>, <see cref="JointMovJ"/>, <see cref="SetSpeed"/>).
/// <see cref="MoveToTargetWithLookAt"/> starts a Cartesian move that a background loop
/// (<see cref="UpdateAsync"/>) advances every <see cref="LoopTimeMs"/> ms by at most
/// <see cref="MaxCoordinateVelocityPerFrame"/> per step.
/// </summary>
/// <remarks>Joint angles are in degrees (<see cref="Joint.ActualAngleDegree"/>/TargetAngleDegree).</remarks>
public abstract class SerialManipulator : IDisposable
{
    /// <summary>Update rate of the motion loop (frames per second).</summary>
    public const double Fps = 20d;

    /// <summary>
    /// Steps whose distance from the world z-axis in XY is below this radius are raised onto a
    /// sphere of this radius, centred at joint 0's height.
    /// </summary>
    private const double CapsuleLimitRadius = 0.5;

    /// <summary>Set when a new move starts, so derived classes can treat its first frame specially.</summary>
    protected bool firstFrameAfterMoveToTargetWithLookAt;
    /// <summary>
    /// 50 ms equals 1000 / Fps. Changing Fps alone does not change the loop period.
    /// </summary>
    private static readonly int loopTimeMs = 50;
    private RobotDriveMode robotDriveMode = RobotDriveMode.None;

    // Move target, look-at point and the current intermediate step.
    private TranslationMatrix _targetPoint = default;
    private TranslationMatrix _lookAtTargetPoint = default;
    private TranslationMatrix _targetPointNextStep;
    private TranslationMatrix _targetPointNextStepBackend;

    private CancellationTokenSource _cts;

    protected double[] targetAngleInternal;

    /// <summary>Maximum Cartesian distance the step may advance per frame.</summary>
    public abstract double MaxCoordinateVelocityPerFrame { get; }

    /// <summary>Computes the joint target angles for the next step toward the target point.</summary>
    public abstract void SetTargets(ref double[] targetAngleDegrees, TranslationMatrix targetPoint, TranslationMatrix targetPointNextStep, TranslationMatrix lookAtTargetPoint);

    /// <summary>Sends joint target angles to the controller for immediate servoing.</summary>
    public abstract void ServoP(double[] targetAngleDegrees, bool force = false);

    /// <summary>Joint-interpolated move to the given angles.</summary>
    public abstract void JointMovJ(double[] targetAngleDegrees);

    /// <summary>Sets the controller speed.</summary>
    public abstract void SetSpeed(int speed);

    /// <summary>Stops the robot at the controller.</summary>
    public abstract void StopInternal();

    /// <summary>Loop interval in milliseconds (1000 / <see cref="Fps"/>).</summary>
    public static int LoopTimeMs => loopTimeMs;

    private double MaxCoordinateVelocity => 1.5;

    public string Name { get; }
    public Joint[] Joints { get; }

    /// <summary>Degrees of freedom (number of joints).</summary>
    public int DoF => Joints.Length;

    public HomogeneousTransformationMatrix EndEffectorTransform { get; private set; }
    public HomogeneousTransformationMatrix ActualEndEffectorWorldTransform { get; private set; }
    protected HomogeneousTransformationMatrix TargetEndEffectorWorldTransform { get; private set; }
    public Joint EndJoint => Joints.Last();

    /// <summary>True once forward kinematics from the actual angles has been computed.</summary>
    protected bool ActualKinematicsReady { get; private set; } = false;

    /// <summary>
    /// One non-reentrant lock serializes the loop step, actual forward kinematics and move starts.
    /// SetTargets and ServoP run while it is held, so they must not call methods that take it.
    /// </summary>
    private SemaphoreSlim SemaphoreSlim = new SemaphoreSlim(1, 1);

    public SerialManipulator(string name, Joint[] joints, HomogeneousTransformationMatrix? endEffectorTransform = null)
    {
        Name = name;
        Joints = joints ?? throw new ArgumentNullException(nameof(joints));
        if (Joints.Length == 0)
            throw new ArgumentException("Manipulator must have at least one joint.");

        // zero pose, default FK.
        targetAngleInternal = new double[Joints.Length];
        _targetPoint = default;

        UpdateEndEffectorTransform(endEffectorTransform ?? HomogeneousTransformationMatrix.Identity);
      
        _cts = new CancellationTokenSource();
        // The loop starts before derived constructors run. It idles until
        // CalculateActualForwardKinematics sets ActualKinematicsReady.
        Task.Run(UpdateAsync, _cts.Token);
    }

    ~SerialManipulator()
    {
    }

    private async Task UpdateAsync()
    {
        while (!_cts.IsCancellationRequested)
        {
            // The delay comes first, so the real period is 50 ms plus the step time rather than a
            // fixed rate.
            await Task.Delay(loopTimeMs);
            try
            {
                if (ActualKinematicsReady)
                {
                    double[] targetAngles = new double[Joints.Length];
                    // Starts from the actual angles so SetTargets adjusts the current pose.
                    targetAngles = Joints.Select(x => x.ActualAngleDegree).ToArray();

                    if (robotDriveMode == RobotDriveMode.MovementCartesion)
                    {
                        this.SemaphoreSlim.Wait();
                        try
                        {
                            // Step length is measured from Joints[2]'s actual world position, which
                            // requires at least three joints.
                            TranslationMatrix actJointPos = Joints[2].ActualWorldTransform.Translation;
                            TranslationMatrix distance = _targetPoint - actJointPos;

                            // Within one step the target is used directly. Example: with a step of 5, a
                            // distance of 3 yields the target, and a distance of 12 yields a point 5 along
                            // the direction.
                            if (distance.Magnitude < MaxCoordinateVelocityPerFrame)
                            {
                                _targetPointNextStepBackend = _targetPoint;
                                _targetPointNextStep = _targetPointNextStepBackend;
                            }
                            else
                            {
                                _targetPointNextStepBackend = (distance.UnitVector * MaxCoordinateVelocityPerFrame) + actJointPos;
                                _targetPointNextStep = _targetPointNextStepBackend;
                            }

                            if (_targetPointNextStep.ProjectionXY.Magnitude < CapsuleLimitRadius)
                            {
                                // Example: radius 0.5, x 0.3, y 0 gives z = 0.4 above joint 0.
                                double z = Math.Sqrt((CapsuleLimitRadius * CapsuleLimitRadius) - ((_targetPointNextStep.X * _targetPointNextStep.X) + (_targetPointNextStep.Y * _targetPointNextStep.Y))) + Joints[0].ActualWorldTransform.Translation.Z;

                                if (_targetPointNextStep.Z > Joints[0].ActualWorldTransform.Translation.Z)
                                {
                                    // Step above the base: keep it outside the capsule.
                                    if (_targetPointNextStep.Z < z)
                                    {
                                        // Lift it onto the capsule surface.
                                        _targetPointNextStep = new TranslationMatrix(_targetPointNextStep.X, _targetPointNextStep.Y, z);
                                    }
                                }
                                else
                                {
                                    // Step at or below the base: move it onto the capsule surface.
                                    _targetPointNextStep = new TranslationMatrix(_targetPointNextStep.X, _targetPointNextStep.Y, z);
                                }
                            }

                            // SetTargets receives both the final goal and the adjusted step, and may
                            // overwrite targetAngles.
                            SetTargets(ref targetAngles, _targetPoint, _targetPointNextStep, _lookAtTargetPoint);

                            CalculateTargetForwardKinematics(targetAngles);
                            bool force = false;
                            ServoP(targetAngles, force);

                            // ServoP has already been sent for this frame. Stop only ends Cartesian mode,
                            // once every joint is within 1 degree of its target.
                            if (CheckJointOnTarget())
                            {
                                this.Stop();
                            }
                        }
                        finally
                        {
                            this.SemaphoreSlim.Release();
                        }
                    }
                    else if (robotDriveMode == RobotDriveMode.None)
                    {
                        bool anyCorrected = false;
                        for (int j = 0; j < targetAngles.Length; j++)
                        {
                            // In idle mode, only joints beyond ±330 degrees are reset to 0; the others
                            // keep their actual angle, and the set is sent with force.
                            if (targetAngles[j] > 330.0d)
                            {
                                targetAngles[j] = 0.0d;
                                anyCorrected = true;
                            }

                            if (targetAngles[j] < -330.0d)
                            {
                                targetAngles[j] = 0.0d;
                                anyCorrected = true;
                            }
                        }

                        // Send the reset angles if any joint was out of range.
                        if (anyCorrected)
                        {
                            ServoP(targetAngles, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Keep the loop running after a failed frame.
                Trace.TraceError($"{Name}: motion loop frame failed: {ex}");
            }
        }
    }

    private bool CheckJointOnTarget()
    {
        int countNotOnTarget = Joints.Where(x => Math.Abs(x.ActualAngleDegree - x.TargetAngleDegree) > 1.0d).Count();

        return countNotOnTarget <= 0;
    }

    public void UpdateEndEffectorTransform(HomogeneousTransformationMatrix endEffectorTransform)
    {
        EndEffectorTransform = endEffectorTransform;
    }

    /// <summary>Forward kinematics from the actual joint angles.</summary>
    public void CalculateActualForwardKinematics(ReadOnlySpan<double> q)
    {
        if (q.Length != DoF)
            throw new ArgumentException($"q length must be {DoF}");

        // The lock keeps the loop from reading joint transforms halfway through an update.
        this.SemaphoreSlim.Wait();
        
        HomogeneousTransformationMatrix accumulated = HomogeneousTransformationMatrix.Identity;

        for (int i = 0; i < DoF; i++)
        {
            accumulated = Joints[i].SetActualState(q[i], accumulated);
        }

        // Apply the end-effector transform.
        ActualEndEffectorWorldTransform = accumulated * EndEffectorTransform;

        // Nothing in the class clears this flag again.
        this.ActualKinematicsReady = true;

        this.SemaphoreSlim.Release();
    }

    /// <summary>Forward kinematics from the target joint angles.</summary>
    protected void CalculateTargetForwardKinematics(double[] targetAngleDegrees)
    {
        if (targetAngleDegrees.Length != DoF)
            throw new ArgumentException($"q length must be {DoF}");

        HomogeneousTransformationMatrix accumulated = HomogeneousTransformationMatrix.Identity;

        for (int i = 0; i < DoF; i++)
        {
            accumulated = Joints[i].SetTargetState(targetAngleDegrees[i], accumulated);
        }

        // Apply the end-effector transform.
        TargetEndEffectorWorldTransform = accumulated * EndEffectorTransform;
    }

    /// <summary>
    /// Starts a Cartesian move toward <paramref name="endEffectorTargetTranslation"/> while looking at
    /// <paramref name="lookAtTarget"/>; the update loop advances the step by at most
    /// <see cref="MaxCoordinateVelocityPerFrame"/> per frame.
    /// </summary>
    public void MoveToTargetWithLookAt(TranslationMatrix endEffectorTargetTranslation, TranslationMatrix lookAtTarget)
    {
        this.SemaphoreSlim.Wait();
        try
        {
            // Mark the first frame of the new move.
            firstFrameAfterMoveToTargetWithLookAt = true;

            for (int i = 0; i < this.Joints.Length; i++)
            {
                this.Joints[i].RampStartMillis = 0.0d;
            }

            _targetPoint = endEffectorTargetTranslation;

            // Uses the same Joints[2] reference and one-step snap as the loop, so the first step
            // exists before the mode switches.
            TranslationMatrix a1e1_0 = this.Joints[2].ActualWorldTransform.Translation;
            TranslationMatrix distance = _targetPoint - a1e1_0;

            if (distance.Magnitude < this.MaxCoordinateVelocityPerFrame)
            {
                _targetPointNextStepBackend = _targetPoint;
                _targetPointNextStep = _targetPointNextStepBackend;
            }
            else
            {
                _targetPointNextStepBackend = (distance.UnitVector * this.MaxCoordinateVelocityPerFrame) + a1e1_0;
                _targetPointNextStep = _targetPointNextStepBackend;
            }

            this._lookAtTargetPoint = lookAtTarget;
            // The mode is set last, inside the lock, so the loop never sees the new mode paired with
            // old target fields.
            this.robotDriveMode = RobotDriveMode.MovementCartesion;
        }
        finally
        {
            this.SemaphoreSlim.Release();
        }
    }

    public void Stop()
    {
        // Takes no lock, because the loop calls it while holding the semaphore.
        this.robotDriveMode = RobotDriveMode.None;
    }

    public void Dispose()
    {
        // The loop only sees cancellation after its current delay and step have finished.
        _cts.Cancel();
        StopInternal();
    }
}
