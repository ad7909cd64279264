/*
 * Adapts the driver object `_robot` to several robot interfaces. Settings and connection calls
 * pass straight through, and the driver's connection and fault events are raised again with this
 * service as sender. DoMovementAsync scales speeds below 100 percent and runs the waypoints as a
 * joint sequence inside RunWithProgressAsync, which watches driver feedback during the run and
 * turns passed waypoints into MovementProgress events. Jogging lazily builds one shared
 * JointJogQueue, and point capture reads the joints twice to reject stale or moving readings.
 * Synchronous helpers start async work through RunAndLogAsync, which writes failures to Trace
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;
using GalriVio.Client.RoboticsLibrary.Abstractions.Models;
using GalriVio.Client.RoboticsLibrary.FairinoLibrary.Models;

namespace GalriVio.Client.RoboticsLibrary.FairinoLibrary.Services;

/// <summary>
/// <see cref="FairinoFR5"/> donanım katmanının <see cref="IRobotService"/> uyarlaması.
/// </summary>
public sealed class FairinoFR5Service : IRobotService, IRobotMovementValidator, IRobotLiveControl, IDisposable,
    IRobotMovementProgress, IRobotWorkcell
{
    /// <summary>
    /// The single driver instance that every forwarding property and call goes through; Dispose
    /// detaches from its events and then disposes it.
    /// </summary>
    private readonly FairinoFR5 _robot;

    /// <summary>
    /// Controller address the constructor uses when the caller gives none.
    /// </summary>
    public const string DefaultIpAddress = "192.168.58.2";

    public const double MaxAimDriftWarningDeg = 5.0;

    public const double MinWristSingularityMarginDeg = 15.0;

    public const int CaptureMaxAgeMs = 300;

    /// <summary>
    /// Largest per-joint change, in degrees, allowed between the two reads in
    /// CaptureCurrentPointAsync; a change of 0.05 or more is reported as Moving.
    /// </summary>
    public const double CaptureStillToleranceDeg = 0.05;

    /// <summary>
    /// Only sets the address and subscribes the relay handlers; no connection is made until Connect
    /// is called, and Dispose removes the same three handlers.
    /// </summary>
    public FairinoFR5Service(string ipAddress = DefaultIpAddress)
    {
        _robot = new FairinoFR5 { IpAddress = ipAddress };
        _robot.ConnectionStatusChanged += OnConnectionStatusChanged;
        _robot.ConnectionStateChanged += OnConnectionStateChanged;
        _robot.RobotFault += OnRobotFault;
    }

    /// <summary>
    /// Read only by DoMovement and MoveToMovementStartPose; it starts empty, so those members log
    /// and send nothing unless a caller fills it.
    /// </summary>
    [Obsolete("Hareketleri RobotMovement olarak tutun ve DoMovementAsync(RobotMovement) ile yürütün (Abstractions 3.0.0).")]
    public IDictionary<MovementType, IReadOnlyList<JointWaypoint>> Movements { get; } =
        new Dictionary<MovementType, IReadOnlyList<JointWaypoint>>();

    /// <summary>
    /// Always empty; DoMovementAsync logs and skips a movement that has no waypoints instead of
    /// looking up a built-in one.
    /// </summary>
    public IReadOnlyList<string> BuiltInMovementIds { get; } = Array.Empty<string>();

    /// <summary>
    /// Passed to MovementValidator by ValidateMovementAsync.
    /// </summary>
    public WorkcellLimits Workcell { get; } = new WorkcellLimits { CameraMountOffsetMm = 300.0 };

    /// <summary>Keşif uç yüzeyi FR5'te yok (yeniden bağlanma <see cref="FairinoFR5.IpAddress"/> ile denetlenir).</summary>
#pragma warning disable CS0067
    public event EventHandler<RobotDiscoveredEventArgs>? RobotDiscovered;
#pragma warning restore CS0067

    #region Wrapped Model Properties and Events

    /// <summary>
    /// These three events are raised by the private On* handlers, which forward each driver event
    /// with this service as the sender.
    /// </summary>
    public event EventHandler<bool>? ConnectionStatusChanged;

    public event EventHandler<RobotConnectionState>? ConnectionStateChanged;

    public event EventHandler<RobotFaultEventArgs>? RobotFault;

    #endregion

    #region Wrapped Flags
    public string IpAddress
    {
        get => _robot.IpAddress;
        // Null is rejected here, so the driver never receives a null address.
        set => _robot.IpAddress = value ?? throw new ArgumentNullException(nameof(value));
    }

    public int CommandPort
    {
        get => _robot.CommandPort;
        set => _robot.CommandPort = value;
    }

    public int FeedbackPort
    {
        get => _robot.FeedbackPort;
        set => _robot.FeedbackPort = value;
    }

    public bool AutoEnable
    {
        get => _robot.AutoEnable;
        set => _robot.AutoEnable = value;
    }

    public TimeSpan MotionTimeout
    {
        get => _robot.MotionTimeout;
        set => _robot.MotionTimeout = value;
    }

    public int DefaultBlendMs
    {
        get => _robot.DefaultBlendMs;
        set => _robot.DefaultBlendMs = value;
    }

    /// <summary>Sabit bakış noktası (mm; tabandan ölçülür). <see cref="FairinoFR5.LookAtTarget"/> aynası —
    /// ayarlanınca konum adımları kamerayı bu noktaya çevirir; <c>null</c> devre dışı.</summary>
    public double[]? LookAtTarget
    {
        get => _robot.LookAtTarget;
        set
        {
            // Null clears the target; any non-null array must have at least three elements (x, y,
            // z).
            if (value is not null && value.Length < 3)
            {
                throw new ArgumentException("Bakış noktası 3 eleman olmalı.", nameof(value));
            }

            // Only the first three values are copied into a new array, so later edits to the
            // caller's array do not reach the driver; for example {100, 200, 300, 1} is stored as
            // {100, 200, 300}.
            _robot.LookAtTarget = value is null ? null : new[] { value[0], value[1], value[2] };
        }
    }

    /// <summary>Kamera yuvarlanma (Rx) açısı, derece — bakış sürücüsünün
    /// <see cref="LookAtOptions.RollOffsetDeg"/> değerinin aynası.</summary>
    public double CameraRollDeg
    {
        // Reads and writes the roll on the current LookAtOptions object; after LookAtOptions is
        // replaced, the value comes from the new object.
        get => _robot.LookAtOptions.RollOffsetDeg;
        set => _robot.LookAtOptions.RollOffsetDeg = value;
    }

    /// <summary>Hareketin etkin açısını döndürür: ondaki onaylanmış açı varsa o, yoksa canlı
    /// <see cref="CameraRollDeg"/>.</summary>
    private double RollFor(RobotMovement movement) => movement.CameraRollDeg ?? CameraRollDeg;

    /// <summary>Bakış matematiği ayarları; bkz. <see cref="LookAtOptions"/>. Null atanamaz.</summary>
    public LookAtOptions LookAtOptions
    {
        get => _robot.LookAtOptions;
        set => _robot.LookAtOptions = value ?? throw new ArgumentNullException(nameof(value));
    }

    /// <summary>Bkz. <see cref="FairinoFR5.LookAtMaxStepDeg"/>.</summary>
    public double LookAtMaxStepDeg
    {
        get => _robot.LookAtMaxStepDeg;
        set => _robot.LookAtMaxStepDeg = value;
    }

    /// <summary>Zamanlı icra (MoveTimeJ) anahtarı; bkz. <see cref="FairinoFR5.TimedExecutionEnabled"/>.</summary>
    public bool TimedExecutionEnabled
    {
        get => _robot.TimedExecutionEnabled;
        set => _robot.TimedExecutionEnabled = value;
    }

    /// <summary>
    /// Joint poses for MoveToZeroPose, MoveToPackingPose and MoveToCameraInstallationPose; null
    /// means the pose is undefined, and the move is logged and skipped.
    /// </summary>
    public double[]? ZeroPose { get; set; }

    public double[]? PackingPose { get; set; }

    public double[]? CameraInstallationPose { get; set; }
    #endregion

    /// <inheritdoc />
    public async Task<TimedMovementReport?> PrepareMovementAsync(
        RobotMovement movement, CancellationToken cancellationToken = default)
    {
        if (movement is null)
        {
            throw new ArgumentNullException(nameof(movement));
        }

        // Speed is applied before planning, so the plan uses the same waypoints that
        // DoMovementAsync would execute.
        movement = movement.WithSpeedApplied();
        if (!TimedExecutionEnabled)
        {
            return null;
        }

        // A movement counts as timed if at least one waypoint has a DurationMs; when every
        // DurationMs is null, no plan is made and null is returned.
        var hasTimedStep = false;
        foreach (var w in movement.Waypoints)
        {
            hasTimedStep |= w.DurationMs is not null;
        }

        if (!hasTimedStep)
        {
            return null;
        }

        // The movement's own look-at target wins, falling back to the service's LookAtTarget; roll
        // comes from RollFor.
        var plan = await _robot.PrepareTimedAsync(
            movement.Waypoints, movement.LookAtTargetMm ?? LookAtTarget, cancellationToken,
            RollFor(movement)).ConfigureAwait(false);
        return TimedMovementReport.From(plan);
    }

    /// <inheritdoc />
    public TimedMovementReport? LastTimedMovement =>
        _robot.LastTimedPlan is { } plan ? TimedMovementReport.From(plan) : null;

    public string SoftwareVersion => _robot.SoftwareVersion;

    public FairinoFeedbackData? LatestFeedback => _robot.LatestFeedback;

    public bool IsConnected => _robot.IsConnected;

    public RobotConnectionState ConnectionState => _robot.ConnectionState;

    public void Connect() => _robot.Connect();

    public void Disconnect() => _robot.Disconnect();

    /// <summary>
    /// Starts ClearErrorAsync and returns without waiting for it or reading its result.
    /// </summary>
    public void ClearError() => ClearErrorAsync();

    public Task<bool> ClearErrorAsync(CancellationToken cancellationToken = default)
        => _robot.ClearErrorAsync(cancellationToken);

    public Task<bool> StopAsync(CancellationToken cancellationToken = default)
        => _robot.StopAsync(cancellationToken);

    public Task RunJointSequenceAsync(
        IReadOnlyList<JointWaypoint> waypoints,
        int? speedFactor = null,
        int? cp = null,
        CancellationToken cancellationToken = default)
        => _robot.RunJointSequenceAsync(waypoints, speedFactor, cp, cancellationToken);

    /// <summary>
    /// Sends a one-waypoint sequence carrying the given speed and acceleration; the sequence-level
    /// overrides are left null.
    /// </summary>
    public Task MoveToJointsAsync(
        double[] joints,
        int? speedJ = null,
        int? accJ = null,
        CancellationToken cancellationToken = default)
        => _robot.RunJointSequenceAsync(new[] { new JointWaypoint(joints, speedJ, accJ, 0) }, null, null, cancellationToken);

    /// <summary>
    /// The driver read is synchronous; cancellation is checked only once, before the read.
    /// </summary>
    public Task<JointReadResult> GetCurrentJointsAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(_robot.GetCurrentJoints());
    }

#region Not Acceptable Methods

    /// <summary>
    /// These members and MoveToMovementStartPose all go through MoveToConfiguredPose, so an
    /// undefined pose is logged instead of throwing.
    /// </summary>
    public void MoveToZeroPose() => MoveToConfiguredPose(ZeroPose, nameof(MoveToZeroPose));

    public void MoveToPackingPose() => MoveToConfiguredPose(PackingPose, nameof(MoveToPackingPose));

    public void MoveToCameraInstallationPose() =>
        MoveToConfiguredPose(CameraInstallationPose, nameof(MoveToCameraInstallationPose));

    /// <inheritdoc />
    public Task DoMovementAsync(RobotMovement movement, CancellationToken cancellationToken = default)
    {
        if (movement is null)
        {
            throw new ArgumentNullException(nameof(movement));
        }

        // An empty movement completes successfully without sending anything.
        if (movement.Waypoints.Count == 0)
        {
            LogUnsupported(nameof(DoMovementAsync) + '(' + movement.ToString() + ") — nokta dizisi boş, FR5'te yerleşik hareket yok");
            return Task.CompletedTask;
        }

        // Scaling happens only below 100 percent; for example, 50 is logged and applied, while a
        // movement at 100 is used unchanged.
        if (movement.SpeedPercent < 100)
        {
            Trace.WriteLine($"[FairinoFR5] {movement.ToString()}: hız %{movement.SpeedPercent} uygulanıyor.");
            movement = movement.WithSpeedApplied();
        }

        // The scaled movement is captured in a local so that the run lambda and the progress
        // tracker see the same waypoints.
        var current = movement;
        return RunWithProgressAsync(current,
            () => _robot.RunJointSequenceAsync(current.Waypoints, null, null, cancellationToken,
                current.LookAtTargetMm,
                RollFor(current)));
    }

    /// <remarks>
    /// <b>Korunmuş eski yüzey (Abstractions 3.0):</b> FR5'te yerleşik hareket yok; <see cref="DoMovementAsync"/>
    /// kullanılmalı. Tanımlı hareket yoksa log basıp <see cref="Task.CompletedTask"/> döndürür (komut gitmez).
    /// </remarks>
    [Obsolete("DoMovementAsync(RobotMovement) kullanın.")]
    public Task DoMovement(MovementType movementType)
    {
        // A missing key and an empty list are treated alike: the call is logged and a completed
        // task is returned.
        if (!Movements.TryGetValue(movementType, out var waypoints) || waypoints.Count == 0)
        {
            LogUnsupported(nameof(DoMovement) + '(' + movementType.ToString() + ") — bu hareket tanımlanmamış");
            return Task.CompletedTask;
        }

        // Runs without cancellation and outside RunWithProgressAsync, so no progress events are
        // raised.
        return _robot.RunJointSequenceAsync(waypoints, null, null, CancellationToken.None);
    }

    /// <remarks>
    /// <b>Korunmuş eski yüzey (Abstractions 3.0):</b> ilk eklemli noktaya MoveToJointsAsync ile gidilmeli.
    /// <b>Davranış:</b> tanımlı hareketin ilk eklemli noktasına gider; hedef çözümlenemezse komut gitmez (log).
    /// </remarks>
    [Obsolete("Hareketin ilk noktasına MoveToJointsAsync ile gidin.")]
    public void MoveToMovementStartPose(MovementType movementType)
    {
        // Picks the first waypoint that has joints and skips wait steps; if none is found, target
        // stays null and MoveToConfiguredPose logs the request.
        double[]? target = null;
        if (Movements.TryGetValue(movementType, out var waypoints))
        {
            foreach (var w in waypoints)
            {
                if (w.Joints is not null)
                {
                    target = w.Joints;
                    break;
                }
            }
        }

        MoveToConfiguredPose(target, nameof(MoveToMovementStartPose) + '(' + movementType.ToString() + ')');
    }

#endregion


    #region Old Methods - Refactored V4

    /// <summary>
    /// Starts the move and returns once it first yields; any failure is written to Trace rather
    /// than thrown.
    /// </summary>
    public void MoveToTargetWithLookAt(TranslationMatrix endEffectorTargetTranslation, TranslationMatrix lookAtTarget)
        => RunAndLogAsync(ct => MoveToTargetWithLookAtAsync(endEffectorTargetTranslation, lookAtTarget, ct),
            nameof(MoveToTargetWithLookAt));

    /// <inheritdoc />
    /// <remarks>
    /// Koordinatlar <see cref="TranslationMatrix"/> içinde metre; kontrolcüye mm olarak gönderilir.
    /// </remarks>
    public Task MoveToTargetWithLookAtAsync(
        TranslationMatrix endEffectorTargetTranslation,
        TranslationMatrix lookAtTarget,
        CancellationToken cancellationToken = default)
        => _robot.MoveToPoseWithLookAtAsync(
            new[]
            {
                endEffectorTargetTranslation.X * 1000.0,
                endEffectorTargetTranslation.Y * 1000.0,
                endEffectorTargetTranslation.Z * 1000.0
            },
            new[]
            {
                lookAtTarget.X * 1000.0,
                lookAtTarget.Y * 1000.0,
                lookAtTarget.Z * 1000.0
            },
            cancellationToken);

    #endregion

    /// <summary>Tanımlı pozu yürütür; poz yoksa log yazar ve komut göndermez.</summary>
    private void MoveToConfiguredPose(double[]? pose, string member)
    {
        // A null pose is logged and no command is sent.
        if (pose is null)
        {
            LogUnsupported(member + " — bu poz FR5 için tanımlanmamış");
            return;
        }

        // The returned task is not awaited, so this method returns as soon as the move first
        // yields and errors reach only the log.
        RunAndLogAsync(ct => MoveToJointsAsync(pose, cancellationToken: ct), member);
    }

    /// <summary>Senkron yardımcı üyeler için; hata gözlenmemiş görev olarak kalmaz, log'a yazılır.</summary>
    private static async Task RunAndLogAsync(Func<CancellationToken, Task> action, string member)
    {
        // The action always receives CancellationToken.None, so these fire-and-forget moves cannot
        // be cancelled from here.
        try
        {
            await action(CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Every exception is caught and logged with its type name and message; nothing is
            // rethrown.
            Trace.WriteLine($"[FairinoFR5Service] {member} başarısız: {ex.GetType().Name}: {ex.Message}");
        }
    }

    /// <summary>Desteklenmeyen isteği log'lar; komut gönderilmez.</summary>
    private static void LogUnsupported(string member) =>
        Trace.WriteLine($"[FairinoFR5Service] DESTEKLENMİYOR: {member}, komut gönderilmedi.");


    #region IRobotMovementValidator
    public Task<MovementValidationResult> ValidateMovementAsync(
        RobotMovement movement, double[]? defaultLookAtTargetMm = null,
        CancellationToken cancellationToken = default)
    {
        if (movement is null)
        {
            throw new ArgumentNullException(nameof(movement));
        }

        // Both the original and the speed-applied movement go to the validator, so it can compare
        // the requested values with the effective ones.
        var effective = movement.WithSpeedApplied();
        // Look-at precedence: the movement's own target, then the caller's default, then the
        // service's LookAtTarget.
        var look = effective.LookAtTargetMm ?? defaultLookAtTargetMm ?? LookAtTarget;
        return MovementValidator.ValidateAsync(
            movement, effective, Fr5Kinematics.Profile, look, RollFor(effective),
            _robot.LookAtOptions, _robot.LookAtMaxStepDeg, TimedExecutionEnabled, Workcell,
            cancellationToken);
    }

    #endregion

    #region IDisposable
    public void Dispose()
    {
        // Handlers are detached before the driver is disposed, so events raised during disposal do
        // not reach this service's subscribers.
        _robot.ConnectionStatusChanged -= OnConnectionStatusChanged;
        _robot.ConnectionStateChanged -= OnConnectionStateChanged;
        _robot.RobotFault -= OnRobotFault;
        _robot.Dispose();
    }

    private void OnConnectionStatusChanged(object? sender, bool isConnected) =>
        ConnectionStatusChanged?.Invoke(this, isConnected);

    private void OnConnectionStateChanged(object? sender, RobotConnectionState state) =>
        ConnectionStateChanged?.Invoke(this, state);

    private void OnRobotFault(object? sender, RobotFaultEventArgs e) =>
        RobotFault?.Invoke(this, e);
    #endregion

    #region IRobotLiveControl

    /// <summary>
    /// Created on first access to Jog and reused afterwards.
    /// </summary>
    private JointJogQueue? _jog;

    /// <summary>
    /// The queue gets the kinematics profile, a joint reader that throws on a failed read, and a
    /// move delegate that sends one waypoint with the same value for speed and acceleration.
    /// </summary>
    private JointJogQueue Jog
        => _jog ??= new JointJogQueue(Fr5Kinematics.Profile, CurrentJointsOrThrow,
            (target, speed, token) => _robot.RunJointSequenceAsync(
                new[] { new JointWaypoint(target, speed, speed, 0) }, null, null, token));

    public Task<double[]> JogJointAsync(
        int jointIndex, double deltaDeg, int speedPercent = 15,
        CancellationToken cancellationToken = default)
    {
        // Indices are zero-based: J1 is 0 and J6 is 5.
        if (jointIndex is < 0 or > 5)
        {
            throw new ArgumentOutOfRangeException(nameof(jointIndex), "Eklem 0-5 olmalı (J1 = 0).");
        }

        // While a look-at target is set, indices 3 to 5 (J4 to J6) are computed in the driver, so
        // only 0 to 2 may be jogged.
        if (jointIndex >= 3 && LookAtTarget is not null)
        {
            throw new InvalidOperationException(
                "Bakış açıkken J4-J6 sürücüde hesaplanır; yalnız J1-J3 jog edilebilir.");
        }

        // Connection is checked after the argument checks, so bad arguments throw even when the
        // robot is offline.
        if (!IsConnected)
        {
            throw new InvalidOperationException("Fairino FR5 bağlı değil.");
        }

        return Jog.JogAsync(jointIndex, deltaDeg, speedPercent, cancellationToken);
    }

    public async Task StopJogAsync()
    {
        // Cancel comes first so the queue sends no further moves, then StopAsync halts the robot,
        // then the worker returned by Cancel (possibly null) is awaited. Reading Jog creates the
        // queue if none exists.
        var jogWorker = Jog.Cancel();
        await StopAsync().ConfigureAwait(false);

        if (jogWorker is not null)
        {
            try
            {
                // Cancellation is expected here, and any other failure of the worker is ignored so
                // that stopping still completes.
                await jogWorker.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                /* beklenen: iptal */
            }
            catch (Exception)
            {
            }
        }
    }

    private double[] CurrentJointsOrThrow()
    {
        var read = _robot.GetCurrentJoints();
        if (!read.IsOk)
        {
            throw new InvalidOperationException($"Anlık eklemler okunamadı: {read}");
        }

        // Returns a copy, so the jog queue can change the array without touching the stored read
        // result.
        return (double[])read.Joints.Clone();
    }
    #endregion

    #region IRobotWorkcell

    /// <summary>
    /// Checks run in order: connection, controller fault, freshness of the first read, freshness of
    /// the second read, then stillness. Each failure returns a result with no joints instead of
    /// throwing.
    /// </summary>
    public async Task<PointCaptureResult> CaptureCurrentPointAsync(CancellationToken cancellationToken = default)
    {
        if (!IsConnected)
        {
            return new PointCaptureResult(null, PointCaptureFailure.NotConnected, "Robot bağlı değil.");
        }

        if (LatestFeedback is { HasFault: true })
        {
            return new PointCaptureResult(null, PointCaptureFailure.Fault,
                "Kontrolcü hata durumunda; önce hatayı temizleyin.");
        }

        var first = _robot.GetCurrentJoints();
        // A read must be OK and have a known Age under 300 ms; a null Age counts as stale.
        if (!first.IsOk || first.Age is not { } firstAge || firstAge.TotalMilliseconds >= 300)
        {
            return new PointCaptureResult(null, PointCaptureFailure.Stale, $"Okuma taze değil: {first}");
        }

        // Cancelling during this wait throws OperationCanceledException instead of returning a
        // failure result.
        await Task.Delay(150, cancellationToken).ConfigureAwait(false);

        var second = _robot.GetCurrentJoints();
        if (!second.IsOk || second.Age is not { } secondAge || secondAge.TotalMilliseconds >= 300)
        {
            return new PointCaptureResult(null, PointCaptureFailure.Stale, $"Okuma taze değil: {second}");
        }

        // Drift is the largest absolute change across the six joints; for example, J2 reading
        // 10.00 and then 10.03 gives 0.03 and passes, while 10.06 is reported as Moving.
        var drift = Enumerable.Max(Enumerable.Range(0, 6),
            i => Math.Abs(first.Joints![i] - second.Joints![i]));
        if (drift >= CaptureStillToleranceDeg)
        {
            return new PointCaptureResult(
                null,
                PointCaptureFailure.Moving,
                $"Robot hareket ediyor (150 ms'de {drift:F2}°).");
        }

        // The second read is kept, rounded to three decimals with Math.Round's default to-even
        // midpoint rule; for example, 12.34567 becomes 12.346.
        var joints = new JointWaypoint(
            Enumerable.Select(second.Joints!, v => Math.Round(v, 3)).ToArray(), null, null, 0);

        return new PointCaptureResult(joints, PointCaptureFailure.None, "Yakalandı.");
    }

    public Task MoveToMovementPointAsync(
        RobotMovement movement, int pointIndex, int speedPercent = 20,
        CancellationToken cancellationToken = default)
    {
        if (movement is null)
        {
            throw new ArgumentNullException(nameof(movement));
        }

        // pointIndex is zero-based; the error message below reports it one-based.
        if (pointIndex < 0 || pointIndex >= movement.Waypoints.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(pointIndex));
        }

        // A null Joints marks a wait step, which has no position to move to.
        var joints = movement.Waypoints[pointIndex].Joints;
        if (joints is null)
        {
            throw new ArgumentException(
                $"{pointIndex + 1}. adım bir bekleme adımı (eklemsiz); gidilecek nokta değil.", nameof(pointIndex));
        }

        // Clamps the speed to 1..100; for example, 0 becomes 1 and 250 becomes 100.
        var speed = Math.Max(1, Math.Min(100, speedPercent));
        // Sends a cloned joint array so the movement's waypoint is not shared, using the
        // movement's own look-at target and roll.
        return _robot.RunJointSequenceAsync(
            new[] { new JointWaypoint((double[])joints.Clone(), speed, speed, 0) },
                null, null, cancellationToken,
                movement.LookAtTargetMm,
                RollFor(movement));
    }

    public Task PlayFromPointAsync(
        RobotMovement movement, int fromIndex, int? toIndex = null, int? speedPercent = null,
        CancellationToken cancellationToken = default)
    {
        if (movement is null)
        {
            throw new ArgumentNullException(nameof(movement));
        }

        // toIndex defaults to the last waypoint; with no waypoints it becomes -1, and the
        // fromIndex check below throws.
        var to = toIndex ?? movement.Waypoints.Count - 1;
        if (fromIndex < 0 || fromIndex >= movement.Waypoints.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(fromIndex));
        }

        if (to < fromIndex || to >= movement.Waypoints.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(toIndex));
        }

        // Only the first step must have joints; wait steps later in the range are kept.
        if (movement.Waypoints[fromIndex].Joints is null)
        {
            throw new ArgumentException("Başlangıç adımı bir bekleme adımı (eklemsiz).", nameof(fromIndex));
        }

        var partial = new List<JointWaypoint>();
        for (var i = fromIndex; i <= to; i++)
        {
            var w = movement.Waypoints[i];
            // Each waypoint is cloned, so the partial movement shares no waypoint objects with the
            // original.
            partial.Add(w.Clone());
        }

        // Names use one-based bounds; for example, Id "pick" with fromIndex 2 and toIndex 4
        // becomes "pick[3-5]". A given speedPercent overrides the movement's own.
        var partialMovement = new RobotMovement(
            $"{movement.Id}[{fromIndex + 1}-{to + 1}]",
            $"{movement.DisplayName} [{fromIndex + 1}-{to + 1}]",
            partial)
        {
            LookAtTargetMm = movement.LookAtTargetMm,
            CameraRollDeg = movement.CameraRollDeg,
            SpeedPercent = speedPercent ?? movement.SpeedPercent,
        };

        // Going through DoMovementAsync gives the partial run the same speed scaling and progress
        // events as a full run.
        return DoMovementAsync(partialMovement, cancellationToken);
    }

    /// <summary>
    /// Delegates to the kinematics profile and does not use the driver.
    /// </summary>
    public PointDescription DescribePoint(double[] joints, double[] targetMm) =>
        Fr5Kinematics.Profile.Describe(joints, targetMm);

    #endregion

    #region IRobotMovementProgress

    /// <summary>
    /// Raised only through Raise; if there are no subscribers when a movement starts, that run
    /// skips progress tracking entirely.
    /// </summary>
    public event EventHandler<MovementProgressEventArgs>? MovementProgress;

    /// <summary>
    /// Hareketi yürütür; ilerleme geri besleme örneklerinden üretilir ve <see cref="MovementProgress"/>
    /// üzerinden bildirilir.
    /// </summary>
    private async Task RunWithProgressAsync(RobotMovement movement, Func<Task> run)
    {
        // Subscribers are checked once at the start, so handlers added later get no events for
        // this run.
        if (MovementProgress is null)
        {
            await run().ConfigureAwait(false);
            return;
        }

        // The tracker matches feedback against each waypoint's joints, using the profile's wrist
        // start index.
        var tracker = new WaypointPassTracker(movement.Waypoints.Select(w => w.Joints!).ToList(),
            Fr5Kinematics.Profile.WristStartIndex);
        // The gate makes feedback callbacks and the completion block run one at a time.
        var gate = new object();
        // The start time is the origin for the seconds value carried by every event of this run.
        var start = DateTime.UtcNow;
        // Index -1 marks events that do not refer to a waypoint.
        Raise(new MovementProgressEventArgs(movement.Id, MovementProgressKind.Started, -1, start, 0));

        var moving = false;
        (int Index, DateTime At, double DeviationDeg)? heldFirst = null;
        void OnFeedback(object? sender, FairinoFeedbackData fb)
        {
            lock (gate)
            {
                // Motion counts as started at the first sample taken at or after start that has
                // MotionDone false.
                if (!moving && fb.SampledAtUtc >= start && !fb.MotionDone)
                {
                    moving = true;
                    Raise(new MovementProgressEventArgs(movement.Id, MovementProgressKind.MotionStarted, -1,
                        fb.SampledAtUtc, (fb.SampledAtUtc - start).TotalSeconds));
                    // A held first point is released right after MotionStarted, giving the order
                    // Started, MotionStarted, PointReached(0).
                    if (heldFirst is { } h)
                    {
                        Raise(new MovementProgressEventArgs(movement.Id, MovementProgressKind.PointReached,
                            h.Index, fb.SampledAtUtc, (fb.SampledAtUtc - start).TotalSeconds,
                            h.DeviationDeg));
                        heldFirst = null;
                    }
                }

                // Feed reports every waypoint passed by this sample, with its time and deviation.
                foreach (var (index, at, deviation) in tracker.Feed(fb.SampledAtUtc, fb.Joints))
                {
                    // Point 0 can match before motion is detected, for example when the robot
                    // already stands there, so it is held instead of being reported early.
                    if (!moving && index == 0)
                    {
                        heldFirst = (index, at, deviation);
                    }
                    else
                    {
                        Raise(new MovementProgressEventArgs(movement.Id, MovementProgressKind.PointReached,
                            index, at, (at - start).TotalSeconds, deviation));
                    }
                }
            }
        }

        // Subscribed after Started is raised and before the run begins; the finally block removes
        // it on every path.
        _robot.FeedbackReceived += OnFeedback;
        try
        {
            await run().ConfigureAwait(false);
            var finished = DateTime.UtcNow;
            lock (gate)
            {
                // If motion was never detected, the held first point is still reported before
                // Completed.
                if (heldFirst is { } held)
                {
                    Raise(new MovementProgressEventArgs(movement.Id, MovementProgressKind.PointReached,
                        held.Index, held.At, (held.At - start).TotalSeconds, held.DeviationDeg));
                }

                // An unfinished tracker is only logged; Completed is still raised.
                if (!tracker.IsComplete)
                {
                    Trace.WriteLine($"[FairinoFR5] {movement}: ilerleme izi {tracker.NextIndex + 1}. noktada kaldı " +
                                     "(geri besleme eksik olabilir).");
                }

                Raise(new MovementProgressEventArgs(movement.Id, MovementProgressKind.Completed, -1, finished,
                    (finished - start).TotalSeconds));
            }
        }
        catch
        {
            var failedAt = DateTime.UtcNow;
            // Failed carries the next waiting waypoint index; the exception is then rethrown to
            // the caller.
            Raise(new MovementProgressEventArgs(movement.Id, MovementProgressKind.Failed, tracker.NextIndex,
                failedAt, (failedAt - start).TotalSeconds));
            throw;
        }
        finally
        {
            _robot.FeedbackReceived -= OnFeedback;
        }
    }

    /// <summary>
    /// Subscribers run synchronously on the calling thread; for feedback-driven events that is
    /// inside the gate lock.
    /// </summary>
    private void Raise(MovementProgressEventArgs e)
    {
        try
        {
            MovementProgress?.Invoke(this, e);
        }
        catch (Exception)
        {
            /* İlerleme abonelerinin hatası hareketi durdurmaz. */
        }
    }

    #endregion
}
