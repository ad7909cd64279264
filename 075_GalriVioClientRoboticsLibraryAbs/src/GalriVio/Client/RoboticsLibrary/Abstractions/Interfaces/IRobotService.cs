/*
 * Declares the contract a robot arm driver offers: four events for discovery, connection and
 * faults, calls to connect, disconnect and clear errors, named poses, movements, and joint-space
 * motion and reading. Connection is exposed twice, as the IsConnected flag with a bool event and
 * as a RobotConnectionState with its own event. The two MovementType-based members are marked
 * obsolete and name their replacements, DoMovementAsync with a RobotMovement and
 * MoveToJointsAsync.
 */
using GalriVio.Client.RoboticsLibrary.Abstractions.Models;

namespace GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;

/// <summary>
/// Bir robot kolu sürücüsünün ortak yüzeyi: bağlantı, hareket ve eklem okuma.
/// </summary>
public interface IRobotService
{
    event EventHandler<RobotDiscoveredEventArgs>? RobotDiscovered;
    event EventHandler<bool>? ConnectionStatusChanged;
    event EventHandler<RobotConnectionState>? ConnectionStateChanged;
    event EventHandler<RobotFaultEventArgs>? RobotFault;

    string IpAddress { get; set; }
    bool IsConnected { get; }
    RobotConnectionState ConnectionState { get; }
    /// <summary>Robot programında yerleşik hareketlerin kimlikleri.</summary>
    IReadOnlyList<string> BuiltInMovementIds { get; }

    void Connect();
    void Disconnect();
    void ClearError();

    Task DoMovementAsync(RobotMovement movement, CancellationToken cancellationToken = default);

    [Obsolete("DoMovementAsync(RobotMovement) kullanın.")]
    Task DoMovement(MovementType movementType);

    [Obsolete("Hareketin ilk noktasına MoveToJointsAsync ile gidin.")]
    void MoveToMovementStartPose(MovementType movementType);

    void MoveToPackingPose();
    void MoveToCameraInstallationPose();
    void MoveToZeroPose();
    void MoveToTargetWithLookAt(TranslationMatrix endEffectorTargetTranslation, TranslationMatrix lookAtTarget);

    Task RunJointSequenceAsync(IReadOnlyList<JointWaypoint> waypoints, int? speedFactor = null, int? cp = null, CancellationToken cancellationToken = default);
    Task MoveToJointsAsync(double[] joints, int? speedJ = null, int? accJ = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// The result's Status tells a fresh reading apart from a stale, missing or failed one, so
    /// check IsOk before using Joints.
    /// </summary>
    Task<JointReadResult> GetCurrentJointsAsync(CancellationToken cancellationToken = default);
}
