/*
 * Wraps one robot driver object behind the service, validation, live-jog, progress and workcell
 * interfaces, re-raising its connection events and passing most calls through to it. Movements
 * that carry joint waypoints are speed-scaled and run as a driver joint sequence through
 * RunWithProgressAsync. While that runs, a background poller samples feedback snapshots to raise
 * started, motion-started, point-reached, completed and failed events. Movements without waypoints
 * fall back to a named controller script chosen from the movement id. Point capture reads joints
 * twice, 150 ms apart, and accepts only fresh readings taken while the robot is still. Jogging
 * goes to a lazily created queue that reads current joints and sends one-waypoint sequences.
 */
using GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;
using GalriVio.Client.RoboticsLibrary.Abstractions.Models;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace GalriVio.Client.RoboticsLibrary.DobotLibrary.Services;

public sealed class DobotNova5Service : IRobotService, IRobotMovementValidator, IRobotLiveControl, IDisposable, IRobotMovementProgress, IRobotWorkcell
{
    private readonly DobotNova5 _robot;

    public const string DefaultIpAddress = "192.168.5.1";

    public const double MinWristSingularityMarginDeg = 15.0;

    /// <summary>
    /// These ids are the same ones that DoMovementAsync maps to controller scripts when a movement
    /// has no waypoints.
    /// </summary>
    public IReadOnlyList<string> BuiltInMovementIds { get; } = new[] { "HalfCircle", "ZigZag", "Circle", "ZoomIn" };

    /// <summary>
    /// Created on first use by the Jog property. The queue reads joints through
    /// CurrentJointsOrThrow and moves by sending a one-waypoint joint sequence, with the jog speed
    /// passed twice to the waypoint.
    /// </summary>
    private JointJogQueue? _jog;

    /// <summary>
    /// This is the age limit for capture readings. The check uses &gt;=, so a reading exactly 300
    /// ms old already counts as stale.
    /// </summary>
    public const int CaptureMaxAgeMs = 300;

    /// <summary>
    /// This is the stillness threshold in degrees. Capture fails when two reads differ by this much
    /// or more on any joint. The progress sampler flags motion once any joint drifts more than this
    /// from its first sample.
    /// </summary>
    public const double CaptureStillToleranceDeg = 0.05;

    /// <summary>
    /// This is the wait between progress samples. Each sample only reads a snapshot.
    /// </summary>
    private const int ProgressPollMs = 8;

    /// <summary>
    /// These are fixed joint targets in degrees, ordered J1 to J6, used by the pose methods below.
    /// </summary>
    private readonly double[] PackingJointPoint = { 172.00, 0.00, -159.50, -19.00, -179.00, 0.00 };
    private readonly double[] CameraInstallationJointPoint = { 90.00, 0.00, 130.00, -130.00, -90.00, 0.00 };
    private readonly double[] ZeroJointPoint = new double[6];

    private Models.RobotMovement ZoomInMovement = new()
    {
        Type = MovementType.LandscapeTers,
        DescartesPoints = new List<double[]>
        {
            new[] { 422.00,   200.00,  700.00,  -94.00,   2.00, 171.00 },
            new[] {  38.00,  -388.00,  650.00,  -94.00,   2.00, 171.00 },
            new[] {   0.00,  -900.00,  400.00,  -94.00,   0.00, 179.00 }
        }
    };
    private readonly double[] ZoomInMovementStartJointPoint = { 52.37, -73.97, 45.22, 56.45, -60.97, 76.43 };
    private readonly double[] HalfCircleMovementStartJointPoint = { 33.36, -96.18, 14.26, 86.19, -35.17, 88.11 };
    /// <summary>
    /// Handed to MovementValidator on every validation call.
    /// </summary>
    public WorkcellLimits Workcell { get; } = new() { CameraBackMm = 250.0 };

    /// <summary>
    /// Subscribes to the driver's four events so they can be re-raised with this service as sender.
    /// The end-effector transform is applied only when one is given.
    /// </summary>
    public DobotNova5Service(HomogeneousTransformationMatrix? endEffectorTransform = null)
    {
        _robot = new DobotNova5();
        _robot.ConnectionStatusChanged += OnConnectionStatusChanged;
        _robot.ConnectionStateChanged += OnConnectionStateChanged;
        _robot.RobotDiscovered += OnRobotDiscovered;
        _robot.RobotFault += OnRobotFault;

        if (endEffectorTransform.HasValue)
        {
            _robot.UpdateEndEffectorTransform(endEffectorTransform.Value);
        }
    }

    public event EventHandler<bool>? ConnectionStatusChanged;
    public event EventHandler<RobotConnectionState>? ConnectionStateChanged;
    public event EventHandler<RobotDiscoveredEventArgs>? RobotDiscovered;
    public event EventHandler<RobotFaultEventArgs>? RobotFault;

    public string IpAddress { get => _robot.IpAddress; set => _robot.IpAddress = value; }
    public bool IsConnected => _robot.IsConnected;
    public RobotConnectionState ConnectionState => _robot.ConnectionState;

    public void Connect() => _robot.Connect();
    public void Disconnect() => _robot.Disconnect();

    public void MoveToTargetWithLookAt(TranslationMatrix endEffectorTargetTranslation, TranslationMatrix lookAtTarget)
    {
        // Speed, continuous-path and joint acceleration are all set to 10 right before the look-at
        // move, so this move always uses those values.
        _robot.SetSpeed(10);
        _robot.SetCP(10);
        _robot.SetAccJ(10);

        _robot.MoveToTargetWithLookAt(endEffectorTargetTranslation, lookAtTarget);
    }

    public double[]? LookAtTarget
    {
        get => _robot.LookAtTarget;
        // Null clears the target. Otherwise only the first three values are copied into a new
        // array, so later edits to the caller's array do not reach the driver. For example,
        // {1,2,3,9} stores {1,2,3}, while a two-element array throws.
        set => _robot.LookAtTarget = value is null
            ? null
            : value.Length >= 3
                ? new[] { value[0], value[1], value[2] }
                : throw new ArgumentException("Bakış noktası 3 eleman olmalı.", nameof(value));
    }

    /// <summary>
    /// Kameranın eksen etrafındaki dönüklüğü (LookAtOptions.RollOffsetDeg).
    /// </summary>
    public double CameraRollDeg
    {
        get => _robot.LookAtOptions.RollOffsetDeg;
        set => _robot.LookAtOptions.RollOffsetDeg = value;
    }

    /// <summary>
    /// Hareket bu dereceyi override ediyorsa onunki, etmiyorsa bağlantının kendi ayarı
    /// (<see cref="CameraRollDeg"/>).
    /// </summary>
    private double RollFor(RobotMovement movement) => movement.CameraRollDeg ?? CameraRollDeg;

    /// <summary>
    /// Kamerayı hedefe bakıma döndürürken kullanılan seçenekler.
    /// RollOffsetDeg için <see cref="CameraRollDeg"/> kullanın.
    /// </summary>
    public LookAtOptions LookAtOptions
    {
        get => _robot.LookAtOptions;
        // Null is rejected here instead of being handed to the driver.
        set => _robot.LookAtOptions = value ?? throw new ArgumentNullException(nameof(value));
    }

    /// <inheritdoc cref="DobotNova5.LookAtMaxStepDeg"/>
    public double LookAtMaxStepDeg
    {
        get => _robot.LookAtMaxStepDeg;
        set => _robot.LookAtMaxStepDeg = value;
    }

    public string CheckLookAtModel() => _robot.CheckLookAtModel();

    public Task RunJointSequenceAsync(
        IReadOnlyList<JointWaypoint> waypoints,
        int? speedFactor = null,
        int? cp = null,
        CancellationToken cancellationToken = default)
        => _robot.RunJointSequenceAsync(waypoints, speedFactor, cp, cancellationToken);

    /// <summary>Moves to the given joint angles.</summary>
    public Task MoveToJointsAsync(double[] joints, int? speedJ = null, int? accJ = null, CancellationToken cancellationToken = default)
        => _robot.MoveToJointsAsync(joints, speedJ, accJ, cancellationToken);

    /// <summary>
    /// Reads the current six joint angles.
    /// </summary>
    public Task<JointReadResult> GetCurrentJointsAsync(CancellationToken cancellationToken = default)
    {
        // The joint read is synchronous. The token is checked once before it, and the result is
        // wrapped in a completed task.
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(_robot.GetCurrentJoints());
    }

    public bool TimedExecutionEnabled
    {
        get => _robot.TimedExecutionEnabled;
        set => _robot.TimedExecutionEnabled = value;
    }

    public Task<bool> StopAsync(CancellationToken cancellationToken = default)
        => _robot.StopAsync();

    /// <summary>Robot modu (ham değer).</summary>
    public long RobotMode => _robot.RobotModeValue;

    public Task<MovementValidationResult> ValidateMovementAsync(
        RobotMovement movement,
        double[]? defaultLookAtTargetMm = null,
        CancellationToken cancellationToken = default)
    {
        if (movement is null) throw new ArgumentNullException(nameof(movement));

        // The scaled copy drives the look-at and roll choice, and the validator receives both the
        // original and the scaled movement.
        var scaled = movement.WithSpeedApplied();
        // The look-at target is chosen in this order: the movement's own target, then the caller's
        // default, then the service-wide LookAtTarget. If all three are null, null is passed.
        var lookAtTarget = scaled.LookAtTargetMm ?? defaultLookAtTargetMm ?? LookAtTarget;
        return MovementValidator.ValidateAsync(movement, scaled, Nova5Kinematics.Profile, lookAtTarget,
            RollFor(scaled), _robot.LookAtOptions, _robot.LookAtMaxStepDeg, TimedExecutionEnabled, Workcell, cancellationToken);
    }

    public void Dispose()
    {
        // Handlers are detached before the driver is disposed, so nothing the driver raises during
        // disposal reaches this service's subscribers.
        _robot.ConnectionStatusChanged -= OnConnectionStatusChanged;
        _robot.ConnectionStateChanged -= OnConnectionStateChanged;
        _robot.RobotDiscovered -= OnRobotDiscovered;
        _robot.RobotFault -= OnRobotFault;
        _robot.Dispose();
    }

    /// <summary>
    /// Each forwarder replaces the sender with this service, so subscribers never receive the
    /// driver object as sender.
    /// </summary>
    private void OnConnectionStatusChanged(object? sender, bool isConnected) => ConnectionStatusChanged?.Invoke(this, isConnected);
    private void OnConnectionStateChanged(object? sender, RobotConnectionState state) => ConnectionStateChanged?.Invoke(this, state);
    private void OnRobotDiscovered(object? sender, RobotDiscoveredEventArgs e) => RobotDiscovered?.Invoke(this, e);
    private void OnRobotFault(object? sender, RobotFaultEventArgs e) => RobotFault?.Invoke(this, e);

    public void MoveToPackingPose()
    {
        // Speed 60 is set before each of the three fixed-pose joint moves.
        _robot.SetSpeed(60);
        _robot.JointMovJ(PackingJointPoint);
    }
    public void MoveToCameraInstallationPose()
    {
        _robot.SetSpeed(60);
        _robot.JointMovJ(CameraInstallationJointPoint);
    }
    public void MoveToZeroPose()
    {
        _robot.SetSpeed(60);
        _robot.JointMovJ(ZeroJointPoint);
    }

    /// <summary>
    /// Komut göndermeden zamanlanmış hareketin planını hazırlar; zaman denetimi kapalıysa veya
    /// hareket zamanlanmamışsa <c>null</c> döner.
    /// </summary>
    public async Task<TimedMovementReport?> PrepareMovementAsync(
        RobotMovement movement,
        CancellationToken cancellationToken = default)
    {
        if (movement is null) throw new ArgumentNullException(nameof(movement));
        // Scaling is applied before the checks, so any plan is built from the speed-scaled
        // waypoints.
        movement = movement.WithSpeedApplied();

        // Returns null without calling the planner when timed execution is off or when no waypoint
        // carries a duration.
        if (!TimedExecutionEnabled) return null;
        if (!movement.Waypoints.Any(w => w.DurationMs.HasValue)) return null;

        // The planner gets the movement's look-at target, or the service default if it has none,
        // plus the roll resolved by RollFor.
        var plan = await _robot.PrepareTimedAsync(movement.Waypoints, movement.LookAtTargetMm ?? LookAtTarget, cancellationToken, RollFor(movement)).ConfigureAwait(false);
        return TimedMovementReport.From(plan);
    }

    /// <summary>Son hazırlanan zamanlanmış hareketin raporu (yoksa <c>null</c>).</summary>
    public TimedMovementReport? LastTimedMovement =>
        _robot.LastTimedPlan is { } plan ? TimedMovementReport.From(plan) : null;

    /// <summary>Hareketi yürütür.</summary>
    /// <remarks>
    /// Waypoint taşıyan hareket RunJointSequenceAsync üzerinden koşar; waypoint taşımayan
    /// hareketler için ad üzerinden robottaki script'e düşülür.
    /// </remarks>
    public Task DoMovementAsync(RobotMovement movement, CancellationToken cancellationToken = default)
    {
        if (movement is null) throw new ArgumentNullException(nameof(movement));

        // A movement with waypoints is scaled only when SpeedPercent is below 100. At 100 or above
        // it runs unchanged.
        if (movement.Waypoints.Count > 0)
        {
            if (movement.SpeedPercent < 100)
            {
                Trace.WriteLine($"[DobotNova5Service] {movement}: hız %{movement.SpeedPercent} uygulanıyor.");
                movement = movement.WithSpeedApplied();
            }
            // Runs through RunWithMovementTargetAsync, so progress events are raised when there
            // are subscribers.
            return RunWithMovementTargetAsync(movement, cancellationToken);
        }

        // A script cannot take a speed percent, so the requested speed is only traced.
        if (movement.SpeedPercent < 100)
        {
            Trace.WriteLine($"[DobotNova5Service] {movement}: hız %{movement.SpeedPercent} robottaki script'e uygulanamaz, script kendi hızıyla çalışır.");
        }

        // Maps the movement id to a script name. For example, id "Circle" runs script "Landscape",
        // and an unknown id sends nothing and completes at once.
        var scriptName = movement.Id switch
        {
            "HalfCircle" => "Portrait",
            "ZigZag" => "PortraitTers",
            "Circle" => "Landscape",
            "ZoomIn" => "LandscapeTers",
            _ => null
        };
        if (scriptName is null)
        {
            Trace.WriteLine($"[DobotNova5Service] DoMovementAsync: {movement} için nokta dizisi yok ve robotta script yok — komut gönderilmedi.");
            return Task.CompletedTask;
        }
        // The script is started and an already-completed task is returned, so awaiting it does not
        // wait for the script to end.
        _robot.RunScript(scriptName);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Speed factor and cp are passed as null because any scaling is already in the waypoints. The
    /// movement's roll and look-at target go in as overrides.
    /// </summary>
    private Task RunWithMovementTargetAsync(RobotMovement movement, CancellationToken cancellationToken)
        => RunWithProgressAsync(movement, () => _robot.RunJointSequenceAsync(movement.Waypoints, null, null, cancellationToken, rollOverride: RollFor(movement), lookAtOverride: movement.LookAtTargetMm));

    [Obsolete("DoMovementAsync(RobotMovement) kullanın.")]
    public async Task DoMovement(MovementType movementType)
    {
        // Each movement type runs the script of the same name. Any other type does nothing.
        switch (movementType)
        {
            case MovementType.Portrait:
                _robot.RunScript("Portrait");
                break;
            case MovementType.PortraitTers:
                _robot.RunScript("PortraitTers");
                break;
            case MovementType.Landscape:
                _robot.RunScript("Landscape");
                break;
            case MovementType.LandscapeTers:
                _robot.RunScript("LandscapeTers");
                break;
            default:
                break;
        }
    }

    [Obsolete("Hareketin ilk noktasına MoveToJointsAsync ile gidin.")]
    public void MoveToMovementStartPose(MovementType movementType) { }

    public void ClearError()
    {
        _robot.ClearError();
    }

    // --------------------------------------------------------------------
    // Live joint jog
    // --------------------------------------------------------------------

    private JointJogQueue Jog => _jog ??= new JointJogQueue(
        Nova5Kinematics.Profile,
        CurrentJointsOrThrow,
        (target, speed, token) => _robot.RunJointSequenceAsync(
            new[] { new JointWaypoint(target, speed, speed) },
            null, null, token));

    /// <summary>Tek eklemi jog eder; bakış açıkken yalnız J1-J3.</summary>
    public Task<double[]> JogJointAsync(int jointIndex, double deltaDeg, int speedPercent = 15, CancellationToken cancellationToken = default)
    {
        // The checks run in this order: index range, then the look-at rule (while a target is set,
        // only indices 0-2 may be jogged), then connection. For example, index 4 with a target set
        // throws InvalidOperationException even when the robot is disconnected.
        if (jointIndex is < 0 or > 5)
            throw new ArgumentOutOfRangeException(nameof(jointIndex), "Eklem 0-5 olmalı (J1 = 0).");
        if (jointIndex >= 3 && LookAtTarget is not null)
            throw new InvalidOperationException(
                "Bakış açıkken J4-J6 sürücüde hesaplanır; yalnız J1-J3 jog edilebilir.");
        if (!IsConnected)
            throw new InvalidOperationException("Dobot Nova 5 bağlı değil.");
        return Jog.JogAsync(jointIndex, deltaDeg, speedPercent, cancellationToken);
    }

    /// <summary>Jog kuyruğunu ve robotu durdurur.</summary>
    public async Task StopJogAsync()
    {
        // The queue is cancelled first and hands back its running worker, if any. Then the robot
        // is stopped, and the worker is awaited with any exception ignored, because stopping is
        // the goal.
        var worker = Jog.Cancel();
        await StopAsync().ConfigureAwait(false);
        if (worker is not null)
        {
            try { await worker.ConfigureAwait(false); }
            catch (OperationCanceledException) { }
            catch (Exception) { }
        }
    }

    private double[] CurrentJointsOrThrow()
    {
        // A read that is not OK throws, so the jog queue never works from a failed read.
        var read = _robot.GetCurrentJoints();
        if (!read.IsOk)
            throw new InvalidOperationException($"Anlık eklemler okunamadı: {read}");
        // The clone gives the queue its own array, separate from the read result.
        return (double[])read.Joints.Clone();
    }

    /// <summary>Nokta yakalama: see interface (connected + fresh joints + robot still).</summary>
    public async Task<PointCaptureResult> CaptureCurrentPointAsync(CancellationToken cancellationToken = default)
    {
        // Connection and alarm are checked before any joint read, and each failure returns a
        // result instead of throwing.
        if (!IsConnected)
            return new PointCaptureResult(null, PointCaptureFailure.NotConnected, "Robot bağlı değil.");
        if (_robot.HasAlarm)
            return new PointCaptureResult(null, PointCaptureFailure.Fault, "Robot alarm durumunda; önce hatayı temizleyin.");

        var first = _robot.GetCurrentJoints();
        // A reading is stale if it is not OK, has no age, or is 300 ms old or older.
        if (!first.IsOk || first.Age is null || first.Age.Value.TotalMilliseconds >= CaptureMaxAgeMs)
            return new PointCaptureResult(null, PointCaptureFailure.Stale, $"Okuma taze değil: {first}");

        // The 150 ms gap lets motion show up as a difference between the two reads. Cancelling
        // during this wait throws instead of returning a failure result.
        await Task.Delay(150, cancellationToken).ConfigureAwait(false);

        var second = _robot.GetCurrentJoints();
        if (!second.IsOk || second.Age is null || second.Age.Value.TotalMilliseconds >= CaptureMaxAgeMs)
            return new PointCaptureResult(null, PointCaptureFailure.Stale, $"Okuma taze değil: {second}");

        // Takes the largest absolute change across the six joints. For example, changes of 0.03
        // and 0.06 degrees give 0.06, which fails the 0.05 tolerance.
        var maxDelta = Enumerable.Range(0, 6).Max(i => Math.Abs(first.Joints[i] - second.Joints[i]));
        if (maxDelta >= CaptureStillToleranceDeg)
            return new PointCaptureResult(null, PointCaptureFailure.Moving, $"Robot hareket ediyor (150 ms'de {maxDelta:F2}°).");

        // The second reading is rounded to three decimals, so 12.34567 becomes 12.346.
        var joints = second.Joints.Select(v => Math.Round(v, 3)).ToArray();
        return new PointCaptureResult(new JointWaypoint(joints), PointCaptureFailure.None, "Yakalandı.");
    }

    /// <summary>Seçili noktaya giden tek hareket: <c>pointIndex</c> NOKTASININ kendi eklemlerine
    /// giden tek hedef gönderir.</summary>
    public Task MoveToMovementPointAsync(RobotMovement movement, int pointIndex, int speedPercent = 20, CancellationToken cancellationToken = default)
    {
        if (movement is null) throw new ArgumentNullException(nameof(movement));
        // The index must point at an existing waypoint. A waypoint without joints is a wait step
        // and is rejected below.
        if (pointIndex < 0 || pointIndex >= movement.Waypoints.Count) throw new ArgumentOutOfRangeException(nameof(pointIndex));
        var target = movement.Waypoints[pointIndex].Joints;
        if (target is null)
            throw new ArgumentException($"{pointIndex + 1}. adım bir bekleme adımı (eklemsiz); gidilecek nokta değil.", nameof(pointIndex));
        // Speed is clamped to 1..100, so 0 becomes 1 and 150 becomes 100.
        var speed = Math.Max(1, Math.Min(100, speedPercent));
        // This single-target move skips progress reporting. The target is cloned so the driver
        // does not share the movement's array.
        return _robot.RunJointSequenceAsync(
            new[] { new JointWaypoint((double[])target.Clone(), speed, speed) },
            null, null, cancellationToken,
            rollOverride: RollFor(movement), lookAtOverride: movement.LookAtTargetMm);
    }

    /// <summary>from→to noktalarıyla yeni bir <see cref="RobotMovement"/> (adım kayıpsız klon) ve
    /// onu <see cref="DoMovementAsync"/> ile oynatır – normal yürütme yolu (zamanlama, ilerleme).
    /// <c>toIndex</c> verilmezse sonuna kadar.</summary>
    public Task PlayFromPointAsync(RobotMovement movement, int fromIndex, int? toIndex = null, int? speedPercent = null, CancellationToken cancellationToken = default)
    {
        if (movement is null) throw new ArgumentNullException(nameof(movement));
        // The end index defaults to the last waypoint. With no waypoints it is -1, and the
        // fromIndex check then throws.
        var to = toIndex ?? movement.Waypoints.Count - 1;
        if (fromIndex < 0 || fromIndex >= movement.Waypoints.Count) throw new ArgumentOutOfRangeException(nameof(fromIndex));
        if (to < fromIndex || to >= movement.Waypoints.Count) throw new ArgumentOutOfRangeException(nameof(toIndex));
        // Only the start step must have joints. Wait steps later in the range are copied along
        // with the rest.
        if (movement.Waypoints[fromIndex].Joints is null)
            throw new ArgumentException("Başlangıç adımı bir bekleme adımı (eklemsiz).", nameof(fromIndex));

        // Steps are cloned so the subset shares no waypoint objects with the original. For
        // example, from 2 to 4 copies three steps and names the subset with the suffix [3-5].
        var steps = new List<JointWaypoint>();
        for (var i = fromIndex; i <= to; i++)
        {
            var step = movement.Waypoints[i];
            steps.Add(step.Clone());
        }
        var subset = new RobotMovement($"{movement.Id}[{fromIndex + 1}-{to + 1}]",
                                       $"{movement.DisplayName} [{fromIndex + 1}-{to + 1}]", steps)
        {
            LookAtTargetMm = movement.LookAtTargetMm,
            CameraRollDeg = movement.CameraRollDeg,
            SpeedPercent = speedPercent ?? movement.SpeedPercent
        };
        // The subset goes through DoMovementAsync, so it gets the same speed scaling and progress
        // events as a full movement.
        return DoMovementAsync(subset, cancellationToken);
    }

    /// <summary>Nokta tanımı; Nova5Kinematics.Profile.Describe'a delege eder.</summary>
    public PointDescription DescribePoint(double[] joints, double[]? targetMm) => Nova5Kinematics.Profile.Describe(joints, targetMm);

    // --------------------------------------------------------------------
    // Hareket ilerlemesi (planlandı / hareketlendi / noktadan geçti / bitti / başarısız)
    // --------------------------------------------------------------------

    /// <summary>Hareket ilerlemesi (planlandı / hareketlendi / noktadan geçti / bitti / başarısız).
    /// Hiç abone yoksa iz üretilmez.</summary>
    public event EventHandler<MovementProgressEventArgs>? MovementProgress;

    /// <summary>Runs the movement and, while subscribers exist, polls the robot feedback to emit
    /// planned, moving, passed-waypoint, finished and failed events. Polling sends no command to the device.
    /// </summary>
    private async Task RunWithProgressAsync(RobotMovement movement, Func<Task> run)
    {
        // Without subscribers the run is awaited directly, with no tracker and no poller.
        if (MovementProgress is null)
        {
            await run().ConfigureAwait(false);
            return;
        }

        // The tracker gets each waypoint's joints (null for wait steps) and the wrist start index.
        // Feed returns the waypoints it counts as reached, each with index, time and distance in
        // degrees.
        var tracker = new WaypointPassTracker(
            movement.Waypoints.Select(w => w.Joints).ToList(), Nova5Kinematics.Profile.WristStartIndex);
        var start = DateTime.UtcNow;
        // Started is raised with index -1 before the driver is called.
        Raise(new MovementProgressEventArgs(movement.Id, MovementProgressKind.Started, -1, start, 0, null));

        var stop = new CancellationTokenSource();
        try
        {
            // Moving is detected from the feedback frames; still = within tolerance of the first sample.
            double[]? firstJoints = null;
            // Once moving becomes true it stays true. heldFirst keeps waypoint 0 if it is reached
            // before motion is seen, so its PointReached never comes ahead of MotionStarted.
            var moving = false;
            (int Index, DateTime When, double DistanceDeg)? heldFirst = null;

            void Sample()
            {
                var (joints, nonce) = _robot.FeedbackSnapshot();
                if (joints is null) return; // feedback not seen yet — nothing is inferred from an unknown state
                var now = DateTime.UtcNow;
                // The first non-null frame becomes the fixed reference for the stillness check.
                firstJoints ??= joints;
                if (!moving)
                {
                    // Mode 7 = DRAG: the robot is being moved by hand without a command.
                    if (nonce == 7 || joints.Zip(firstJoints).Max(p => Math.Abs(p.First - p.Second)) > CaptureStillToleranceDeg)
                    {
                        moving = true;
                        // Once motion is seen, MotionStarted is raised and then any held waypoint
                        // 0 is released, stamped with the current time instead of the time it was
                        // reached.
                        Raise(new MovementProgressEventArgs(movement.Id, MovementProgressKind.MotionStarted, -1, now, (now - start).TotalSeconds, null));
                        if (heldFirst is { } held)
                        {
                            Raise(new MovementProgressEventArgs(movement.Id, MovementProgressKind.PointReached, held.Index, now, (now - start).TotalSeconds, held.DistanceDeg));
                            heldFirst = null;
                        }
                    }
                }
                foreach (var (index, when, distanceDeg) in tracker.Feed(now, joints))
                {
                    if (!moving && index == 0) { heldFirst = (index, when, distanceDeg); continue; } // wait for motion onset
                    Raise(new MovementProgressEventArgs(movement.Id, MovementProgressKind.PointReached, index, when, (when - start).TotalSeconds, distanceDeg));
                }
            }

            async Task Poll()
            {
                while (!stop.IsCancellationRequested)
                {
                    try { Sample(); } catch (Exception) { /* feedback noise is not a movement failure */ }
                    // Cancelling stop cuts the delay short, so the poller exits within one
                    // interval after the run ends.
                    try { await Task.Delay(ProgressPollMs, stop.Token).ConfigureAwait(false); }
                    catch (OperationCanceledException) { break; }
                }
            }

            // Sample runs on the thread pool while the driver executes. The final Sample below
            // runs only after the poller has been awaited, so the two never sample at the same
            // time.
            var poll = Task.Run(Poll);
            try
            {
                await run().ConfigureAwait(false);
                stop.Cancel();
                await poll.ConfigureAwait(false);
                Sample(); // last sample after the run
                var finishedAt = DateTime.UtcNow;
                // Runs too short for the poller to see Moving still report the held first waypoint.
                if (heldFirst is { } held)
                    Raise(new MovementProgressEventArgs(movement.Id, MovementProgressKind.PointReached, held.Index, held.When, (held.When - start).TotalSeconds, held.DistanceDeg));
                // An unfinished trace is only logged. Completed is still raised because the run
                // itself succeeded.
                if (!tracker.IsComplete)
                    Trace.WriteLine($"[DobotNova5Service] {movement}: ilerleme izi {tracker.NextIndex + 1}. noktada kaldı (geri besleme eksik olabilir).");
                Raise(new MovementProgressEventArgs(movement.Id, MovementProgressKind.Completed, -1, finishedAt, (finishedAt - start).TotalSeconds, null));
            }
            catch
            {
                // On failure the poller is stopped and awaited, and Failed carries the tracker's
                // next index as the waypoint not reached. The original exception is then rethrown.
                stop.Cancel();
                try { await poll.ConfigureAwait(false); } catch { /* already reporting the original failure */ }
                var at = DateTime.UtcNow;
                Raise(new MovementProgressEventArgs(movement.Id, MovementProgressKind.Failed, tracker.NextIndex, at, (at - start).TotalSeconds, null));
                throw;
            }
        }
        finally
        {
            // On both the success and failure paths the poller has been awaited before this
            // dispose.
            stop.Dispose();
        }
    }

    /// <summary>
    /// Because exceptions are caught here, a MovementProgress handler cannot abort a run. If one
    /// handler throws, any handlers after it in the invocation list miss that event.
    /// </summary>
    private void Raise(MovementProgressEventArgs e)
    {
        // Abone hatası hareketin raporunu yutmamalı.
        try { MovementProgress?.Invoke(this, e); }
        catch (Exception) { /* gözetleyicinin kendi sorunu; yayın devam eder */ }
    }
}
