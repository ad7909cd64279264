/*
 * Declares what a robotics module offers to its user interface: a catalogue of robot descriptors
 * and the selected robot, and connection status with events for state changes, discovered robots
 * and faults. It covers two kinds of motion: classic movements described by waypoint lists, and
 * data movements held in an editable movement table. It also offers live joint control, point
 * capture and fixed poses.
 */
namespace GalriVio.Client.RoboticsLibrary.Interfaces;

using GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;
using GalriVio.Client.RoboticsLibrary.Abstractions.Models;
using GalriVio.Client.RoboticsLibrary.Models;

/// <summary>
/// Robot kataloğu, seçili robot, hareket verisi ve bağlantı durumunu yöneten modül arayüzü.
/// </summary>
public interface IRoboticsService
{
    IReadOnlyList<RoboticsRobotDescriptor> AvailableRobots { get; }
    RoboticsRobotDescriptor SelectedRobot { get; }
    RobotConnectionState ConnectionState { get; }
    bool IsConnected { get; }
    /// <summary>
    /// ConnectionStateChanged passes the new state as its argument, whereas StateChanged passes
    /// none, so its handlers must read the properties again to see what changed.
    /// </summary>
    event EventHandler<RobotConnectionState>? ConnectionStateChanged;
    event EventHandler? StateChanged;
    event EventHandler<RoboticsDiscoveredRobot>? RobotDiscovered;
    event EventHandler<RoboticsRobotFault>? RobotFault;
    bool IsActive { get; }
    void SetActive(bool active);
    Task ApplyDiscoveredRobotAsync(string ipAddress);
    Task SelectRobotAsync(string robotValue);
    RoboticsRobotCapabilities SelectedCapabilities { get; }
    MovementType SelectedMovement { get; }
    void SetSelectedMovement(MovementType movement);
    Task StartCaptureCountdownAsync(double countdownSeconds);
    void ClearError();
    Task RunMovementAsync(MovementType movement);
    /// <summary>
    /// The waypoint getters return mutable List instances, while saving takes a read-only list, so
    /// an edited copy can be handed straight to SaveMovementWaypointsAsync.
    /// </summary>
    List<GalriVio.Client.RoboticsLibrary.Models.GlambotWaypointSetting> GetMovementWaypoints(MovementType movement);
    List<GalriVio.Client.RoboticsLibrary.Models.GlambotWaypointSetting> GetDefaultMovementWaypoints(MovementType movement);
    Task SaveMovementWaypointsAsync(MovementType movement, IReadOnlyList<GalriVio.Client.RoboticsLibrary.Models.GlambotWaypointSetting> waypoints);
    Task ResetMovementWaypointsAsync(MovementType movement);
    Task GoToWaypointAsync(MovementType movement, int index);
    /// <summary>
    /// Reading joints can be cancelled through the token, and it may also report base joints
    /// through the optional callback.
    /// </summary>
    Task<JointReadResult> ReadCurrentWaypointJointsAsync(MovementType movement, Action<double[]>? onBaseJoints = null, CancellationToken cancellationToken = default);
    IReadOnlyList<RobotMovement> DataMovements { get; }
    RobotMovement SelectedDataMovement { get; }
    void SetSelectedDataMovement(string movementId);
    Task RunDataMovementAsync(string movementId);
    IReadOnlyList<RobotMovement> EnabledDataMovements { get; }
    string MovementTableSource { get; }
    RobotMovementTable GetEditableMovementTable();
    RobotMovementTable GetPackageMovementTable();
    Task SaveMovementTableAsync(RobotMovementTable table);
    /// <summary>
    /// Saving as default yields a nullable string, unlike SaveMovementTableAsync, so callers must
    /// allow for null.
    /// </summary>
    Task<string?> SaveMovementTableAsDefaultAsync(RobotMovementTable table);
    Task ResetMovementTableAsync();
    Task<MovementValidationResult> ValidateDataMovementAsync(RobotMovement movement, double[]? posePointMm = null, double? cameraRollDeg = null);
    bool SupportsLiveControl { get; }
    /// <summary>
    /// The live-control calls return nullable joint arrays, so each caller must handle a null
    /// result.
    /// </summary>
    Task<double[]?> JogJointAsync(int jointIndex, double deltaDeg);
    bool AutoHeadEnabled { get; }
    Task<double[]?> ReadLiveJointsAsync();
    Task<double[]?> MoveJointsManualAsync(double[] joints, int speedPercent = 15);
    Task<double[]?> StartAutoHeadAsync();
    void StopAutoHead();
    Task StopLiveAsync();
    Task<PointCaptureResult?> CaptureCurrentPointAsync();
    Task MoveToMovementPointAsync(RobotMovement movement, int pointIndex);
    Task PlayFromPointAsync(RobotMovement movement, int fromIndex, int speedPercent);
    PointDescription? DescribePoint(double[] joints, double[] targetMm);
    Task MoveToZeroPoseAsync();
    Task MoveToPackingPoseAsync();
    Task MoveToCameraInstallationPoseAsync();
    Task TestZoomInAsync();
}
