/*
 * Drives a six-joint arm over two TCP links: _command sends text commands and reads their replies,
 * while _feedback holds the latest status sample that every readiness, arrival and alarm check
 * reads. Connect starts a background loop. The loop opens both links, optionally switches the
 * controller to automatic mode and enables it, waits for the first sample and marks the state
 * Ready. It then polls until a link drops or the stream falls silent, closes both links and
 * retries. Public motion calls take _motionLock and run RunJointSequenceCoreAsync, which either
 * sends blended MoveJ commands using the controller's forward kinematics or, for timed waypoints,
 * plans a trajectory and streams ServoJ samples. Faults from replies or status samples pass
 * through RaiseFault, which drops repeats of the same kind and error id until the fault clears or
 * a new session reaches Ready.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.Client.RoboticsLibrary.Abstractions.Models;
using GalriVio.Client.RoboticsLibrary.FairinoLibrary.Models;
using GalriVio.Client.RoboticsLibrary.FairinoLibrary.Services.Tcp;

namespace GalriVio.Client.RoboticsLibrary.FairinoLibrary.Services;

/// <summary>
/// FAIRINO FR5 yüksek seviye sürücü. Robotu 8080 (komut) ve 8083 (durum akışı) portları üzerinden kontrol eder.
/// </summary>
internal sealed class FairinoFR5 : IDisposable
{
    internal string IpAddress { get; set; } = "192.168.58.2";
    /// <summary>
    /// Receives each failed attempt with the endpoint that failed and each success with the IP
    /// address; the loop only reports to it and never reads anything back.
    /// </summary>
    private readonly Abstractions.Networking.ConnectFailureStreak _connectStreak = new("[FairinoFR5]");

    /// <summary>
    /// Numeric ids sent alongside each command text; every send pairs an id with its matching text,
    /// e.g. CmdMoveJ with a MoveJ(...) string.
    /// </summary>
    internal const int CmdMoveJ = 201;
    internal const int CmdSetSpeed = 206;
    internal const int CmdRobotEnable = 302;
    internal const int CmdMode = 303;
    internal const int CmdGetActualJointPosDegree = 375;
    internal const int CmdGetForwardKin = 377;
    internal const int CmdGetInverseKinRef = 622;
    internal const int CmdGetSoftwareVersion = 905;
    internal const int CmdGetRobotErrorCode = 1163;
    internal const int CmdStop = 102;

    /// <summary>ServoJ ile eklem açı takibi.</summary>
    internal const int CmdServoJ = 376;
    /// <summary>SetServoJRpyEnable — ServoJ akışı sırasında 0, sonrasında 1 gönderilir.</summary>
    internal const int CmdSetServoJReplyEnable = 1220;
    internal const int CmdResetAllError = 107;
    internal const int DefaultCommandPort = 8080;
    internal const int DefaultFeedbackPort = 8083;

    /// <summary>
    /// Connect timeout for each socket, and also how long WaitForFirstFeedbackAsync waits for the
    /// first status sample; RetryIntervalMs is the pause before the next attempt when drag mode has
    /// not been reported.
    /// </summary>
    private const int ConnectTimeoutMs = 3000;
    private const int RetryIntervalMs = 3000;
    /// <summary>Sürükleme modu bildirildiyse yeniden bağlanma denemeleri arasındaki bekleme.</summary>
    internal const int DragModeRetryIntervalMs = 15_000;

    /// <summary>
    /// Set once SendCheckedAsync has raised the drag-mode fault. It lengthens the retry delay and
    /// keeps that fault from being raised again, and it is cleared only after a later session
    /// reaches Ready.
    /// </summary>
    private bool _dragModeReported;
    /// <summary>
    /// MonitorIntervalMs paces both the first-sample wait and the session poll; ArrivalPollMs paces
    /// WaitForArrivalAsync.
    /// </summary>
    private const int MonitorIntervalMs = 50;
    private const int ArrivalPollMs = 20;
    /// <summary>
    /// Per-joint arrival tolerance in degrees; ChoosePlanningKinematicsAsync also uses it as the
    /// orientation limit for trusting the local model.
    /// </summary>
    private const double ArrivalToleranceDeg = 0.1;
    /// <summary>
    /// When the cache already holds this many plans, it is emptied before the next plan is stored.
    /// </summary>
    private const int TimedCacheSize = 16;

    private readonly FairinoCommandClient _command = new();
    private readonly FairinoFeedbackClient _feedback = new();
    /// <summary>
    /// Single permit, so only one public motion call runs at a time. The Core methods do not take
    /// it, which lets them call each other while a caller holds it.
    /// </summary>
    private readonly SemaphoreSlim _motionLock = new(1, 1);
    /// <summary>
    /// Serializes the replacement of _connectionCts between Connect and Disconnect.
    /// </summary>
    private readonly object _connectLock = new();
    /// <summary>
    /// Keyed by the text from TimedKey; the dictionary also serves as the lock object for its own
    /// reads and writes.
    /// </summary>
    private readonly Dictionary<string, Abstractions.Models.TimedJointTrajectory> _timedCache = new();

    /// <summary>
    /// Token source of the running connection loop; Connect replaces it and Disconnect sets it to
    /// null.
    /// </summary>
    private CancellationTokenSource? _connectionCts;
    private Abstractions.Interfaces.RobotConnectionState _connectionState = Abstractions.Interfaces.RobotConnectionState.Disconnected;
    /// <summary>
    /// True only while the state is Ready; maintained by SetConnectionState.
    /// </summary>
    private bool _isConnected;
    /// <summary>
    /// Kind and error id of the last raised fault in the form kind|id; RaiseFault compares each new
    /// fault against it.
    /// </summary>
    private string? _lastFaultSignature;
    private bool _disposed;

    /// <summary>
    /// Both ports are read on every connect attempt, so a change takes effect at the next retry or
    /// Connect.
    /// </summary>
    internal int CommandPort { get; set; } = DefaultCommandPort;
    internal int FeedbackPort { get; set; } = DefaultFeedbackPort;
    internal bool AutoEnable { get; set; } = true;
    /// <summary>
    /// Reply timeout in milliseconds for every awaited command.
    /// </summary>
    internal int CommandTimeoutMs { get; set; } = 2000;
    /// <summary>
    /// Upper bound for a single WaitForArrivalAsync call, counted from the moment that wait begins.
    /// </summary>
    internal TimeSpan MotionTimeout { get; set; } = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Blend used for MoveJ when neither the call nor the waypoint gives a Cp; it is clamped to
    /// 0–500 ms.
    /// </summary>
    internal int DefaultBlendMs { get; set; } = 200;
    internal LookAtOptions LookAtOptions { get; set; } = new();
    /// <summary>
    /// Hareket hiç görülmediyse varış, komuttan bu süre sonra alınan örneklerle kabul edilir.
    /// </summary>
    internal static readonly TimeSpan NoMotionGrace = TimeSpan.FromMilliseconds(600);
    /// <summary>
    /// GetCurrentJoints reports samples older than FeedbackStaleAfter as stale, and
    /// WaitForArrivalAsync ignores them. Silence longer than FeedbackLostAfter makes MonitorAsync
    /// end the session.
    /// </summary>
    internal static readonly TimeSpan FeedbackStaleAfter = TimeSpan.FromMilliseconds(500);
    private static readonly TimeSpan FeedbackLostAfter = TimeSpan.FromSeconds(3);

    /// <summary>
    /// ConnectionStatusChanged fires only when readiness flips; ConnectionStateChanged fires on
    /// every distinct state.
    /// </summary>
    internal event EventHandler<bool>? ConnectionStatusChanged;
    internal event EventHandler<Abstractions.Interfaces.RobotConnectionState>? ConnectionStateChanged;
    internal event EventHandler<Abstractions.Interfaces.RobotFaultEventArgs>? RobotFault;

    internal bool IsConnected => _isConnected;
    internal Abstractions.Interfaces.RobotConnectionState ConnectionState => _connectionState;
    internal string? SoftwareVersion { get; private set; }

    /// <summary>
    /// Latest sample held by the feedback client; it can be null.
    /// </summary>
    internal FairinoFeedbackData? LatestFeedback => _feedback.Latest;
    /// <summary>
    /// Subscriptions are forwarded directly to the feedback client's Received event.
    /// </summary>
    internal event EventHandler<FairinoFeedbackData>? FeedbackReceived
    {
        add => _feedback.Received += value!;
        remove => _feedback.Received -= value!;
    }

    /// <summary>
    /// Cancels any loop already running before starting a new one, so repeated calls leave one loop
    /// active. The loop runs on the thread pool and Connect returns at once.
    /// </summary>
    internal void Connect()
    {
        lock (_connectLock)
        {
            _connectionCts?.Cancel();
            _connectionCts = new CancellationTokenSource();
            CancellationToken token = _connectionCts.Token;
            // The token is also passed to Task.Run, so if it is cancelled before the task starts,
            // the loop never runs.
            _ = Task.Run(() => ConnectionLoopAsync(token), token);
        }
    }

    /// <summary>
    /// Cancelling first stops the loop from retrying. Closing both clients then breaks any await in
    /// progress, and the state is forced to Disconnected even if the loop is mid-attempt.
    /// </summary>
    internal void Disconnect()
    {
        lock (_connectLock)
        {
            _connectionCts?.Cancel();
            _connectionCts = null;
        }
        _command.Close();
        _feedback.Close();
        SetConnectionState(Abstractions.Interfaces.RobotConnectionState.Disconnected);
    }

    /// <summary>
    /// Each pass is one session attempt: connect command then feedback, initialize, wait for a
    /// sample, mark Ready and monitor until an exception ends the session. Both links are always
    /// closed afterward, and the loop waits before the next pass. It exits only on cancellation.
    /// </summary>
    private async Task ConnectionLoopAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                SetConnectionState(Abstractions.Interfaces.RobotConnectionState.Connecting);

                // target names the endpoint being tried, so a failure is reported against the
                // command port or, once that has succeeded, against the feedback port.
                string target = $"{IpAddress}:{CommandPort}";
                // ConnectAsync returns its error instead of throwing, so a refused connection
                // takes the Failed branch rather than the catch.
                Exception? connectError = await _command.ConnectAsync(IpAddress, CommandPort, ConnectTimeoutMs, token).ConfigureAwait(false);
                if (connectError == null)
                {
                    target = $"{IpAddress}:{FeedbackPort}";
                    connectError = await _feedback.ConnectAsync(IpAddress, FeedbackPort, ConnectTimeoutMs, token).ConfigureAwait(false);
                }
                if (connectError != null)
                {
                    _connectStreak.Failed(target, connectError);
                }
                else
                {
                    _connectStreak.Succeeded(IpAddress);

                    SetConnectionState(Abstractions.Interfaces.RobotConnectionState.Connected);
                    // InitializeAsync can throw, e.g. on a drag-mode rejection. That lands in the
                    // catch below while the state is Connected, which then becomes Reconnecting.
                    await InitializeAsync(token).ConfigureAwait(false);

                    await WaitForFirstFeedbackAsync(token).ConfigureAwait(false);

                    // Yeni oturum temiz başlar: aksi hâlde önceki oturumun hata imzası yeniden
                    // bağlantıda da tutulur ve gerçekten yeni bir hata olsa bile olay üretilmezdi.
                    _lastFaultSignature = null;
                    _dragModeReported = false;
                    SetConnectionState(Abstractions.Interfaces.RobotConnectionState.Ready);

                    // MonitorAsync only ends by throwing, so every established session finishes
                    // through one of the catch clauses.
                    await MonitorAsync(token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                break;
            }
            catch (Exception)
            {
                // A failure before Connected keeps the Connecting state, so listeners only see
                // Reconnecting after a session had been established.
                if (_connectionState == Abstractions.Interfaces.RobotConnectionState.Ready ||
                    _connectionState == Abstractions.Interfaces.RobotConnectionState.Connected)
                {
                    SetConnectionState(Abstractions.Interfaces.RobotConnectionState.Reconnecting);
                }
            }

            // Closing both links here makes the next pass start from fresh sockets, even when only
            // one side failed.
            _command.Close();
            _feedback.Close();
            // Example: after a drag-mode rejection the next attempt comes 15 s later instead of 3
            // s.
            int retryDelayMs = _dragModeReported ? DragModeRetryIntervalMs : RetryIntervalMs;
            try
            {
                // A cancelled delay exits the loop at once instead of trying another connection.
                await Task.Delay(retryDelayMs, token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Runs once per session before Ready. The version query bypasses SendCheckedAsync, so a reply
    /// flagged as an error only leaves SoftwareVersion null.
    /// </summary>
    private async Task InitializeAsync(CancellationToken token)
    {
        FairinoReply versionReply = await _command.SendAsync(CmdGetSoftwareVersion, "GetSoftwareVersion()", CommandTimeoutMs, token).ConfigureAwait(false);
        SoftwareVersion = versionReply.IsError ? null : versionReply.Data;
        Trace.WriteLine("[FairinoFR5] Kontrolcü: " + (SoftwareVersion ?? versionReply.Data));

        // AutoEnable: otomatiğe al → etkinleştir.
        if (!AutoEnable)
        {
            return;
        }

        // The mode switch is sent before enabling; a rejection of either throws from
        // SendCheckedAsync and aborts the session.
        await SendCheckedAsync(CmdMode, "Mode(0)", token).ConfigureAwait(false);
        await SendCheckedAsync(CmdRobotEnable, "RobotEnable(1)", token).ConfigureAwait(false);
    }

    /// <summary>
    /// Polls every MonitorIntervalMs for up to ConnectTimeoutMs; a faulted feedback client fails
    /// immediately rather than waiting out the deadline.
    /// </summary>
    private async Task WaitForFirstFeedbackAsync(CancellationToken token)
    {
        DateTime deadline = DateTime.UtcNow.AddMilliseconds(ConnectTimeoutMs);
        while (_feedback.Latest == null)
        {
            if (_feedback.Faulted || DateTime.UtcNow > deadline)
            {
                throw new TimeoutException("8083 durum akışından paket gelmedi.");
            }
            await Task.Delay(MonitorIntervalMs, token).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Session watchdog: every 50 ms it checks both links and the age of the latest sample, then
    /// hands the sample to the alarm check.
    /// </summary>
    private async Task MonitorAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            await Task.Delay(MonitorIntervalMs, token).ConfigureAwait(false);

            FairinoFeedbackData? fb = _feedback.Latest;
            if (_feedback.Faulted || !_command.IsConnected)
            {
                throw new IOException("Fairino soketlerinden biri koptu.");
            }
            // A sample older than FeedbackLostAfter (3 s) counts as a lost stream, even if the
            // socket still looks open.
            if (fb == null || DateTime.UtcNow - fb.SampledAtUtc > FeedbackLostAfter)
            {
                throw new TimeoutException($"8083 durum akışı {FeedbackLostAfter.TotalSeconds:F0} sn'dir sessiz.");
            }

            MonitorControllerAlarm(fb);
        }
    }

    /// <summary>
    /// Called on every monitor tick and from WaitForArrivalAsync. A sample without a fault resets
    /// the signature, so the next fault, even an identical one, is reported again.
    /// </summary>
    private void MonitorControllerAlarm(FairinoFeedbackData fb)
    {
        if (!fb.HasFault)
        {
            _lastFaultSignature = null;  // hata temizlendi — sonraki hata yeniden bildirilmeli
            return;
        }

        // An emergency stop takes precedence over the error-code description.
        string message = fb.EmergencyStop
            ? "Acil stop basılı."
            : $"Kontrolcü hata durumunda: {FairinoFeedbackData.DescribeErrorCode(fb.ErrorCode)} " +
              $"(error_code {fb.ErrorCode}, ana {fb.MainErrorCode}, alt {fb.SubErrorCode}). Temizlemek için ClearError.";
        // The reported id is the main error code when it is non-zero, otherwise the raw error
        // code; e.g. main 0 and error 5 reports 5.
        RaiseFault(Abstractions.Interfaces.RobotFaultKind.ControllerAlarm, fb.MainErrorCode != 0 ? fb.MainErrorCode : fb.ErrorCode, "8083", message);
    }

    /// <summary>
    /// Returns the reply only on success. Every rejection raises a CommandRejected fault and
    /// throws, with a dedicated exception type for each of the two reply codes handled below.
    /// </summary>
    private async Task<FairinoReply> SendCheckedAsync(int commandId, string data, CancellationToken token)
    {
        FairinoReply reply = await _command.SendAsync(commandId, data, CommandTimeoutMs, token).ConfigureAwait(false);
        if (reply.IsSuccess)
        {
            return reply;
        }

        int errorId = reply.RobotErrorCode;
        // The drag-mode fault is raised only while the flag is clear, but the exception is thrown
        // on every rejection, so the current call and session still abort.
        if (errorId == 123)
        {
            // Robot elle sürükleme modunda: bu arayüzden kontrol edilemez.
            if (!_dragModeReported)
            {
                RaiseFault(
                    Abstractions.Interfaces.RobotFaultKind.CommandRejected,
                    errorId,
                    data,
                    "Robot sürükleme (elle öğretme) modunda olduğu için uygulama onu kontrol edemiyor. " +
                    "Robotun web panelinde sürükleme modunu kapatın (el ikonu); uygulama en geç 15 saniye içinde yeniden bağlanır. " +
                    $"(Komut: {data} → {reply.Data})");
                _dragModeReported = true;
            }
            throw new FairinoDragModeException(data, reply.Data);
        }
        // Raised on each such rejection; RaiseFault drops it while the previous signature is the
        // same.
        if (errorId == 172)
        {
            // Otomatik modun hızı 0 olduğu için komut reddedildi.
            RaiseFault(
                Abstractions.Interfaces.RobotFaultKind.CommandRejected,
                errorId,
                data,
                "Robotun otomatik mod hızı 0 olduğu için hareket edemiyor. Uygulama robota " +
                "bağlıyken robotun web panelinde sağ üstteki Speed (hız) değerini 0'dan büyük " +
                "yapın (ör. %100) ve tekrar deneyin. Otomatik ve manuel modun hızları ayrıdır. " +
                $"(Komut: {data} → {reply.Data})");
            throw new FairinoGlobalSpeedZeroException(data, reply.Data);
        }

        // Generic path for any other error id; the message keeps both the command text and the
        // reply data.
        RaiseFault(Abstractions.Interfaces.RobotFaultKind.CommandRejected, errorId, data, $"Komut reddedildi: {data} → {reply.Data}");
        throw new FairinoCommandRejectedException(errorId, data, reply.Data, $"Fairino komutu reddedildi ({errorId}): {data} → {reply.Data}");
    }

    /// <summary>
    /// Kontrolcünün ileri kinematiği (GetForwardKin): eklem açılarından kartezyen poz.
    /// </summary>
    internal async Task<double[]> GetForwardKinAsync(double[] joints, CancellationToken token)
    {
        // The first six comma-separated values of the controller's reply become the result; any
        // further values are ignored.
        FairinoReply reply = await _command
            .SendAsync(CmdGetForwardKin, "GetForwardKin(" + FormatList(joints) + ")", CommandTimeoutMs, token)
            .ConfigureAwait(false);
        if (reply.IsError)
        {
            throw new InvalidOperationException("GetForwardKin reddedildi: " + reply.Data);
        }
        return ParseList(reply.Data, 6, "GetForwardKin");
    }

    /// <summary>
    /// Never throws: a send failure is logged and returned as false, so cleanup paths can call it
    /// after another exception.
    /// </summary>
    internal async Task<bool> StopAsync(CancellationToken token = default)
    {
        try
        {
            FairinoReply reply = await _command.SendAsync(CmdStop, "STOP", CommandTimeoutMs, token).ConfigureAwait(false);
            return reply.IsSuccess;
        }
        catch (Exception ex)
        {
            Trace.WriteLine("[FairinoFR5] STOP gönderilemedi: " + ex.GetType().Name + ": " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Same no-throw pattern as StopAsync; returns whether the controller accepted the reset.
    /// </summary>
    internal async Task<bool> ClearErrorAsync(CancellationToken token = default)
    {
        try
        {
            FairinoReply reply = await _command.SendAsync(CmdResetAllError, "ResetAllError()", CommandTimeoutMs, token).ConfigureAwait(false);
            return reply.IsSuccess;
        }
        catch (Exception ex)
        {
            Trace.WriteLine("[FairinoFR5] ResetAllError gönderilemedi: " + ex.GetType().Name + ": " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Reads the cached sample without any network call. The result distinguishes not connected, no
    /// sample yet, stale and fresh.
    /// </summary>
    internal JointReadResult GetCurrentJoints()
    {
        try
        {
            if (!_isConnected)
            {
                return JointReadResult.NotConnected();
            }
            FairinoFeedbackData? fb = _feedback.Latest;
            if (fb == null)
            {
                return JointReadResult.NoFeedbackYet();
            }

            TimeSpan age = DateTime.UtcNow - fb.SampledAtUtc;
            // A sample time in the future, e.g. after a clock adjustment, counts as age zero
            // rather than a negative age.
            if (age < TimeSpan.Zero)
            {
                age = TimeSpan.Zero; // clock correction
            }
            // The copy keeps callers from changing the array held by the latest sample.
            var joints = (double[])fb.Joints.Clone();
            // Example: a sample 700 ms old exceeds the 500 ms limit and comes back as Stale, with
            // the joints still filled in.
            return age > FeedbackStaleAfter ? JointReadResult.Stale(joints, fb.SampledAtUtc, age) : JointReadResult.Ok(joints, fb.SampledAtUtc, age);
        }
        catch (Exception ex)
        {
            return JointReadResult.Error("Eklem açıları okunamadı: " + ex.Message);
        }
    }

    /// <summary>
    /// Waypoint dizisini MoveJ komutlarıyla oynatır; süreli waypoint'ler zaman tabanlı yoldan gider.
    /// </summary>
    internal async Task RunJointSequenceAsync(
        IReadOnlyList<JointWaypoint> waypoints, int? speedFactor, int? cp, CancellationToken token,
        double[]? lookAtOverride = null, double? rollOverride = null)
    {
        // Null or empty input returns before taking the lock, so it neither waits for another
        // motion nor checks readiness.
        if (waypoints == null || waypoints.Count == 0)
        {
            return;
        }

        // The wait honours the token, so a cancelled caller never runs; finally releases the lock
        // even when the core throws.
        await _motionLock.WaitAsync(token).ConfigureAwait(false);
        try
        {
            await RunJointSequenceCoreAsync(waypoints, speedFactor, cp, token, applyLookAt: true, lookAtOverride, rollOverride).ConfigureAwait(false);
        }
        finally
        {
            _motionLock.Release();
        }
    }

    /// <summary>
    /// The caller must hold _motionLock. The timed path and MoveToPoseWithLookAtAsync also call
    /// this directly for single-point moves, with applyLookAt false.
    /// </summary>
    private async Task RunJointSequenceCoreAsync(
        IReadOnlyList<JointWaypoint> waypoints, int? speedFactor, int? cp, CancellationToken token,
        bool applyLookAt = true, double[]? lookAtOverride = null, double? rollOverride = default)
    {
        // Readiness is checked before any command, so nothing is sent while disconnected, faulted
        // or outside automatic mode.
        EnsureReadyForMotion();

        // An explicit override wins over LookAtTarget; with applyLookAt false, no look-at point is
        // used at all.
        double[]? lookAt = applyLookAt ? lookAtOverride ?? LookAtTarget : null;
        LookAtOptions lookAtOptions = LookAtOptions.With(rollOverride);

        // Bakış noktası yoksa kamera dönüşü J6 ofseti olarak uygulanır.
        double asyncRoll = rollOverride ?? 0;
        // The roll path runs only when there is no look-at point; with one, the solver below
        // handles wrist orientation instead.
        if (applyLookAt && lookAt == null && (asyncRoll != 0 || waypoints.Any(w => w.CameraRollDeg.HasValue)))
        {
            double[]? measuredJoints = _feedback.Latest?.Joints;
            double[]? currentJoints = measuredJoints is null ? null : (double[])measuredJoints.Clone();
            // The offset is added first, then the wrist is wrapped relative to the measured
            // joints; a null start is passed when no sample exists.
            waypoints = WrapWristSequence(AddJ6Offset(waypoints, asyncRoll),  currentJoints);
        }

        // If timed execution is on and any waypoint has a duration, the whole sequence takes the
        // timed path. In that case speedFactor, cp and the checks below are not used here.
        foreach (JointWaypoint timedCandidate in waypoints)
        {
            if (TimedExecutionEnabled && timedCandidate.DurationMs.HasValue)
            {
                await RunTimedSequenceCoreAsync(waypoints, lookAt, lookAtOptions, token).ConfigureAwait(false);
                return;
            }
        }

        // Pause points have no joints and pass; every other waypoint must carry at least six
        // values.
        foreach (JointWaypoint checkedWaypoint in waypoints)
        {
            if (checkedWaypoint.Joints != null && checkedWaypoint.Joints.Length < 6)
            {
                throw new ArgumentException("Joint dizisi 6 eleman olmalı.", nameof(waypoints));
            }
        }

        if (speedFactor.HasValue)
        {
            // Example: a speed factor of 0 is sent as SetSpeed(1), and 250 is sent as
            // SetSpeed(100).
            await SendCheckedAsync(CmdSetSpeed, $"SetSpeed({Clamp(speedFactor.Value, 1, 100)})", token).ConfigureAwait(false);
        }

        if (lookAt != null)
        {
            double[]? measuredJoints = _feedback.Latest?.Joints;
            double[]? startJoints = measuredJoints is null ? null : (double[])measuredJoints.Clone();
            // The solver rewrites the waypoints for the look-at point. The wrist is then wrapped
            // and checked against limits before anything moves.
            waypoints = await LookAtWristSolver
                .ApplyToSequenceAsync(waypoints, startJoints, lookAt, GetPoseAsync, lookAtOptions, LookAtMaxStepDeg, token)
                .ConfigureAwait(false);
            waypoints = WrapWristSequence(waypoints, startJoints);
            Fr5Kinematics.Profile.ThrowIfWristOutOfLimits(waypoints, lookAtOptions);
        }

        // All forward kinematics is fetched before the first MoveJ, so a rejected or unparsable
        // reply aborts the sequence while the robot is still at rest. Entries for pause points
        // stay null.
        double[][] cartesian = new double[waypoints.Count][];
        for (int index = 0; index < waypoints.Count; index++)
        {
            double[]? joints = waypoints[index].Joints;
            if (joints == null)
            {
                continue; // pause points have no joints
            }

            cartesian[index] = await GetForwardKinAsync(joints, token).ConfigureAwait(false);
        }

        // Cp 0–100 → blend 0–500 ms.
        int blendMs = cp.HasValue ? Clamp(cp.Value, 0, 100) * 5 : Clamp(DefaultBlendMs, 0, 500);

        // lastMovedJoints holds the target of a blended move that has not been waited on yet;
        // moveSentUtc is the send time of the first move in that chain.
        double[]? lastMovedJoints = null;
        DateTime moveSentUtc = default;
        try
        {
            for (int index = 0; index < waypoints.Count; index++)
            {
                token.ThrowIfCancellationRequested();

                JointWaypoint waypoint = waypoints[index];
                // A pause first settles any pending blended chain, so the dwell starts with the
                // robot stopped.
                if (waypoint.Joints == null)
                {
                    if (lastMovedJoints != null)
                    {
                        await WaitForArrivalAsync(lastMovedJoints, token, moveSentUtc).ConfigureAwait(false);
                        lastMovedJoints = null;
                    }
                    if (waypoint.DwellMs > 0) // A–E operator pause
                    {
                        await Task.Delay(waypoint.DwellMs, token).ConfigureAwait(false);
                    }
                    continue;
                }

                bool isLast = index == waypoints.Count - 1;
                bool nextIsPause = !isLast && waypoints[index + 1].Joints == null;
                // A stop is needed before a dwell, at the end and before a pause, and those moves
                // are sent with zero blend so the robot halts exactly there. Example: for A, B, C
                // with no dwell, A and B are sent blended and C with blend 0, and the wait uses
                // the time A was sent.
                bool waitForArrival = waypoint.DwellMs > 0 || isLast || nextIsPause;

                // A waypoint's own Cp overrides the sequence blend and is converted the same way.
                int wpBlendMs = waypoint.Cp.HasValue ? Clamp(waypoint.Cp.Value, 0, 100) * 5 : blendMs;
                string moveJ = BuildMoveJ(waypoint.Joints, cartesian[index], waypoint.SpeedJ, waypoint.AccJ, waitForArrival ? 0 : wpBlendMs);
                if (lastMovedJoints == null)
                {
                    // Arrival baseline: time of the first move of a blended chain.
                    moveSentUtc = DateTime.UtcNow;
                }
                // A rejected MoveJ throws here, which reaches the catch and sends STOP.
                await SendCheckedAsync(CmdMoveJ, moveJ, token).ConfigureAwait(false);

                lastMovedJoints = waypoint.Joints;
                if (!waitForArrival)
                {
                    continue;
                }
                // The baseline passed is the start of the chain, so a DONE sample from before the
                // chain does not count as arrival.
                await WaitForArrivalAsync(waypoint.Joints, token, moveSentUtc).ConfigureAwait(false);
                lastMovedJoints = null;
                if (waypoint.DwellMs > 0)
                {
                    await Task.Delay(waypoint.DwellMs, token).ConfigureAwait(false);
                }
            }
            lastMovedJoints = null;
        }
        catch (Exception ex)
        {
            // Any failure, cancellation included, sends STOP without a token so the stop itself
            // cannot be cancelled. The original exception is then rethrown with its stack trace.
            await StopAsync(CancellationToken.None).ConfigureAwait(false);
            ExceptionDispatchInfo.Capture(ex).Throw();
        }
    }

    /// <summary>
    /// Look-at point used by sequences when no override is passed; null disables look-at wrist
    /// solving.
    /// </summary>
    internal double[]? LookAtTarget { get; set; }

    /// <summary>
    /// Bakış noktasına göre bilek çözümünde waypoint başına izin verilen azami adım (derece).
    /// </summary>
    internal double LookAtMaxStepDeg { get; set; }

    /// <summary>
    /// Her waypoint'te J6'ya (indeks 5) kamera dönüş ofsetini ekler.
    /// </summary>
    internal static IReadOnlyList<JointWaypoint> AddJ6Offset(IReadOnlyList<JointWaypoint> waypoints, double rollDeg)
        => GalriVio.Client.RoboticsLibrary.Abstractions.Models.RobotKinematicsProfile.AddJointOffset(waypoints, 5, rollDeg);

    /// <summary>
    /// Delegates to the kinematics profile with the measured start joints, which may be null.
    /// </summary>
    internal static IReadOnlyList<JointWaypoint> WrapWristSequence(
        IReadOnlyList<JointWaypoint> waypoints,  double[]? start)
        => Fr5Kinematics.Profile.WrapWristSequence(waypoints, start);

    /// <summary>
    /// Açıksa süreli (DurationMs) waypoint içeren diziler ServoJ akışıyla zaman tabanlı oynatılır.
    /// </summary>
    internal bool TimedExecutionEnabled { get; set; }

    /// <summary>
    /// Speed limits and sample period shared by planning, the slowdown log and the ServoJ stream.
    /// </summary>
    private static Abstractions.Models.TrajectoryLimits Fr5Limits => Fr5Kinematics.Limits;
    /// <summary>
    /// <see cref="RunJointSequenceAsync(IReadOnlyList{JointWaypoint}, int?, int?, CancellationToken, double[], double?)"/>
    /// hareketinde kullanılan, IK + hız sınırı uygulanmış en son plan (tanılama).
    /// </summary>
    internal Abstractions.Models.TimedJointTrajectory? LastTimedPlan { get; private set; }

    /// <summary>
    /// Süpürme hattını örnekleyip hız sınırına göre zamanlar; aynı içerik için önbellekten döner.
    /// </summary>
    internal async Task<Abstractions.Models.TimedJointTrajectory> PrepareTimedAsync(
        IReadOnlyList<JointWaypoint> waypoints, double[] lookAt, CancellationToken token, double? rollOverride = null)
    {
        // Builds the options from the roll override and forwards to the cached planner.
        return await PrepareTimedAsync(waypoints, lookAt, LookAtOptions.With(rollOverride), token).ConfigureAwait(false);
    }

    /// <summary>
    /// Looks up the cache by content key, plans on a miss and stores the result. The lock is held
    /// only for lookup and store, so two callers with the same key at the same time can both plan,
    /// and the later store replaces the earlier one.
    /// </summary>
    private async Task<Abstractions.Models.TimedJointTrajectory> PrepareTimedAsync(
        IReadOnlyList<JointWaypoint> waypoints, double[]? lookAt, LookAtOptions options, CancellationToken token)
    {
        string key = TimedKey(waypoints, lookAt, options);
        lock (_timedCache)
        {
            if (_timedCache.TryGetValue(key, out Abstractions.Models.TimedJointTrajectory? cached))
            {
                return cached; // aynı içerik anahtarı: sıfırdan kurulmaz
            }
        }

        // Choosing the kinematics costs up to two controller FK calls per cache miss.
        Func<double[], CancellationToken, Task<CartesianPose>> poseOf = await ChoosePlanningKinematicsAsync(waypoints, token)
            .ConfigureAwait(false);
        var trajectory = await Abstractions.Models.TimedJointTrajectory
            .PlanAsync(waypoints, lookAt, options, poseOf, Fr5Limits, token).ConfigureAwait(false);
        // A TimeScale above 1 means the limits stretched the timing; the log shows peak joint and
        // tool speeds against the limits.
        if (trajectory.TimeScale > 1)
        {
            Trace.WriteLine(
                $"[FairinoFR5] Zaman tabanlı hareket hız sınırı yüzünden {trajectory.TimeScale:F2} kat uzatıldı " +
                $"(tepe eklem {trajectory.PeakJointSpeed:F0}°/s, takım {trajectory.PeakTcpSpeed:F0} mm/s; " +
                $"sınır {Fr5Limits.MaxJointSpeedDegPerS:F0}°/s, {Fr5Limits.MaxTcpSpeedMmPerS:F0} mm/s).");
        }

        lock (_timedCache)
        {
            // Example: with 16 plans stored, adding a 17th first empties the cache, which leaves
            // one entry.
            if (_timedCache.Count >= TimedCacheSize)
            {
                _timedCache.Clear(); // sınırlı tut
            }
            _timedCache[key] = trajectory;
        }
        return trajectory;
    }

    /// <summary>
    /// Yerel FR5 modeli ilk ve son waypoint'te kontrolcünün FK'sıyla uyuşuyorsa hızlı yerel modeli,
    /// aksi hâlde kontrolcünün FK'sını planlama için seçer.
    /// </summary>
    private async Task<Func<double[], CancellationToken, Task<CartesianPose>>> ChoosePlanningKinematicsAsync(
        IReadOnlyList<JointWaypoint> waypoints, CancellationToken token)
    {
        // Only the first and last waypoints are compared, and pause points are skipped. If both
        // are pauses, the worst errors stay zero and the local model is chosen.
        double worstMm = 0;
        double worstDeg = 0;
        foreach (JointWaypoint waypoint in new[] { waypoints[0], waypoints[waypoints.Count - 1] })
        {
            if (waypoint.Joints == null)
            {
                continue;
            }

            CartesianPose controllerPose = await GetPoseAsync(waypoint.Joints, token).ConfigureAwait(false);
            CartesianPose localPose = Fr5Kinematics.Forward(waypoint.Joints);
            double dx = controllerPose.PositionMm[0] - localPose.PositionMm[0];
            double dy = controllerPose.PositionMm[1] - localPose.PositionMm[1];
            double dz = controllerPose.PositionMm[2] - localPose.PositionMm[2];
            worstMm = Math.Max(worstMm, Math.Sqrt(dx * dx + dy * dy + dz * dz));

            // The sum of element-wise products equals the trace of the controller rotation
            // transposed times the local rotation, and the angle between them is acos((trace - 1)
            // / 2). Example: identical rotations give trace 3, then (3 - 1) / 2 = 1, an angle of
            // 0°.
            double rotationTrace = 0;
            for (int col = 0; col < 3; col++)
            {
                for (int row = 0; row < 3; row++)
                {
                    rotationTrace += controllerPose.Rotation[row, col] * localPose.Rotation[row, col];
                }
            }
            // Clamping to [-1, 1] keeps rounding from pushing the value outside the domain of
            // Acos, which would give NaN.
            worstDeg = Math.Max(worstDeg, Math.Acos(Math.Max(-1, Math.Min(1, (rotationTrace - 1) / 2))) * 180 / Math.PI);
        }

        // The local model is used only if both ends agree within 1 mm and within
        // ArrivalToleranceDeg (0.1°).
        if (worstMm <= 1 && worstDeg <= ArrivalToleranceDeg)
        {
            return Fr5Kinematics.ForwardAsync;
        }

        Trace.WriteLine($"[FairinoFR5] Yerel FR5 modeli kontrolcüyle uyuşmuyor ({worstMm:F2} mm, {worstDeg:F2}°) — planlama kontrolcünün FK'sıyla yapılacak (yavaş).");
        return GetPoseAsync;
    }

    /// <summary>
    /// The key is built from the look-at point, the roll offset, and each waypoint's joints,
    /// duration, SpeedJ, dwell and camera roll. Fields not appended, such as AccJ and Cp, do not
    /// distinguish cache entries.
    /// </summary>
    private string TimedKey(IReadOnlyList<JointWaypoint> waypoints, double[]? lookAt, LookAtOptions options)
    {
        var key = new StringBuilder();
        // A missing look-at point is written as '-' and missing joints as 'null', so neither can
        // match formatted numbers.
        key.Append(lookAt == null ? "-" : FormatList(lookAt)).Append('|').Append(options.RollOffsetDeg.ToString(CultureInfo.InvariantCulture));
        foreach (JointWaypoint waypoint in waypoints)
        {
            key.Append('|').Append(waypoint.Joints == null ? "null" : FormatList(waypoint.Joints))
                .Append(';').Append((object?)waypoint.DurationMs)
                .Append(';').Append((object?)waypoint.SpeedJ)
                .Append(';').Append(waypoint.DwellMs)
                .Append(';').Append(waypoint.CameraRollDeg?.ToString(CultureInfo.InvariantCulture));
        }
        return key.ToString();
    }

    /// <summary>
    /// Zaman tabanlı yol: ilk örneğe MoveJ ile yaklaşır, kalan örnekleri örnekleme periyodunda ServoJ ile akıtır.
    /// </summary>
    private async Task RunTimedSequenceCoreAsync(
        IReadOnlyList<JointWaypoint> waypoints, double[]? lookAt, LookAtOptions options, CancellationToken token)
    {
        // LastTimedPlan is set before any motion, so it is available even if the run fails.
        Abstractions.Models.TimedJointTrajectory plan = await PrepareTimedAsync(waypoints, lookAt, options, token).ConfigureAwait(false);
        LastTimedPlan = plan;
        IReadOnlyList<double[]> samples = plan.Samples;

        JointWaypoint first = waypoints[0];
        // The approach reaches the first planned sample with MoveJ, with SpeedJ and AccJ
        // defaulting to 30. Look-at is off because the samples are already solved.
        var approach = new[] { new JointWaypoint(samples[0], first.SpeedJ ?? 30, first.AccJ ?? 30, 0) };
        await RunJointSequenceCoreAsync(approach, null, null, token, applyLookAt: false).ConfigureAwait(false);

        // Per-sample replies are switched off before streaming because the loop uses
        // SendWithoutReply; the finally block switches them back on.
        await SendCheckedAsync(CmdSetServoJReplyEnable, "SetServoJRpyEnable(0)", token).ConfigureAwait(false);
        try
        {
            // Period text with at most three decimals in invariant culture, as sent in every
            // ServoJ.
            string period = Fr5Limits.SamplePeriodS.ToString("0.###", CultureInfo.InvariantCulture);
            // A long-running task gets its own thread, so the timing loop does not tie up a
            // thread-pool worker. Sample 0 is skipped because the approach already reached it.
            await Task.Factory.StartNew(() =>
            {
                Stopwatch clock = Stopwatch.StartNew();
                for (int index = 1; index < samples.Count; index++)
                {
                    token.ThrowIfCancellationRequested();
                    _command.SendWithoutReply(CmdServoJ, $"ServoJ({FormatList(samples[index])},0,0,0,0,0,0,{period},0,0)");
                    // Each sample is due at index times the period from the start, not from the
                    // previous send, so delays do not accumulate. Example: with a 0.008 s period,
                    // sample 10 is due at 0.08 s.
                    double dueSeconds = index * Fr5Limits.SamplePeriodS;
                    while (clock.Elapsed.TotalSeconds < dueSeconds)
                    {
                        // Sleeps while more than 2 ms remain and spins for the rest, trading CPU
                        // for timing accuracy.
                        if (dueSeconds - clock.Elapsed.TotalSeconds > 0.002)
                        {
                            Thread.Sleep(1);
                        }
                        else
                        {
                            Thread.SpinWait(50);
                        }
                    }
                }
            }, token, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
        }
        catch
        {
            // A failed or cancelled stream sends STOP without a token and rethrows.
            await StopAsync(CancellationToken.None).ConfigureAwait(false);
            throw;
        }
        finally
        {
            try
            {
                // Uses CancellationToken.None and ignores errors, so re-enabling replies is always
                // attempted and never replaces the original exception.
                await _command.SendAsync(CmdSetServoJReplyEnable, "SetServoJRpyEnable(1)", CommandTimeoutMs, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }

        // No send time is passed, so arrival is accepted at the first fresh DONE sample with the
        // last sample's joints within tolerance.
        await WaitForArrivalAsync(samples[samples.Count - 1], token).ConfigureAwait(false);
    }

    /// <summary>
    /// Kontrolcünün FK'sıyla eklem açılarından kartezyen poz.
    /// </summary>
    internal async Task<Abstractions.Models.CartesianPose> GetPoseAsync(double[] joints, CancellationToken token)
    {
        // The reply gives x, y, z in millimetres followed by roll, pitch and yaw in degrees,
        // turned here into a position and a rotation matrix.
        double[] pos = await GetForwardKinAsync(joints, token).ConfigureAwait(false);
        return new Abstractions.Models.CartesianPose(
            new[] { pos[0], pos[1], pos[2] }, Abstractions.Models.CartesianPose.RotationFromRpyDegrees(pos[3], pos[4], pos[5]));
    }

    /// <summary>
    /// Hedef poza, bileği bakış noktasına yöneltecek şekilde IK çözüp MoveJ ile gider.
    /// </summary>
    internal async Task MoveToPoseWithLookAtAsync(
        double[] targetMm, double[] lookAtMm, CancellationToken token)
    {
        // Holds the motion lock for both the IK request and the move, so no other motion changes
        // the joints used as the IK reference.
        await _motionLock.WaitAsync(token).ConfigureAwait(false);
        try
        {
            EnsureReadyForMotion();

            // The desired tool rotation faces the look-at point; its roll, pitch and yaw join the
            // target position to form the Cartesian goal.
            double[] rpy = Abstractions.Models.CartesianPose.RpyDegreesFromRotation(
                Abstractions.Models.LookAtWristSolver.DesiredRotation(targetMm, lookAtMm, LookAtOptions));
            var cartesian = new[] { targetMm[0], targetMm[1], targetMm[2], rpy[0], rpy[1], rpy[2] };
            // EnsureReadyForMotion has just checked that a sample exists; its joints are sent as
            // the reference configuration of the IK request.
            double[] currentJoints = (double[])_feedback.Latest!.Joints.Clone();
            FairinoReply reply = await _command.SendAsync(
                    CmdGetInverseKinRef, $"GetInverseKinRef(0,{{{FormatList(cartesian)}}},{{{FormatList(currentJoints)}}})",
                    CommandTimeoutMs, token)
                .ConfigureAwait(false);
            // A rejected IK request raises a fault and throws before any motion.
            if (reply.IsError)
            {
                RaiseFault(
                    Abstractions.Interfaces.RobotFaultKind.CommandRejected,
                    reply.RobotErrorCode,
                    "GetInverseKinRef",
                    "Hedef poza IK çözümü yok: " + reply.Data);
                throw new InvalidOperationException("Hedef poza IK çözümü yok: " + reply.Data);
            }
            double[] joints = ParseList(reply.Data, 6, "GetInverseKinRef");

            // A single waypoint with no speed or acceleration, so BuildMoveJ uses 100 for both.
            // Look-at is off because the orientation is already in the IK result.
            var waypoint = new JointWaypoint(joints, null, null, 0);
            await RunJointSequenceCoreAsync(
                    new[] { waypoint }, null, null, token, applyLookAt: false)
                .ConfigureAwait(false);
        }
        finally
        {
            _motionLock.Release();
        }
    }

    /// <summary>
    /// Throws with an operator-facing message for each condition: not Ready, no sample yet, a
    /// controller fault, or a mode other than automatic.
    /// </summary>
    private void EnsureReadyForMotion()
    {
        if (!_isConnected)
        {
            throw new InvalidOperationException("Fairino FR5 bağlı değil.");
        }
        FairinoFeedbackData? fb = _feedback.Latest;
        if (fb == null)
        {
            throw new InvalidOperationException("Fairino FR5 durum akışı henüz gelmedi.");
        }
        if (fb.HasFault)
        {
            throw new InvalidOperationException($"Fairino FR5 hata durumunda ({FairinoFeedbackData.DescribeErrorCode(fb.ErrorCode)}, ana {fb.MainErrorCode}). Önce ClearError.");
        }

        // Robot_mode 0 = otomatik; 1 = manuel; 2 = sürükleme.
        if (fb.RobotMode != 0)
        {
            throw new InvalidOperationException(fb.RobotMode == 2
                ? "Robot sürükleme (elle öğretme) modunda (robot_mode 2): robotun web panelinde sürükleme modunu kapatın."
                : $"Robot otomatik modda değil (robot_mode {fb.RobotMode} = manuel): robotun web panelinden otomatik moda alın ya da uygulamadan yeniden bağlanın (bağlanınca otomatiğe alınır).");
        }
    }

    /// <summary>
    /// Durum akışında DONE, program çalışmıyor ve eklemler tolerans içinde hedefte olana dek bekler;
    /// komut zamanı verildiyse eski bir DONE yerine hareketin görülmesi ya da <see cref="NoMotionGrace"/> beklenir.
    /// </summary>
    private async Task WaitForArrivalAsync(
        double[] target, CancellationToken token, DateTime? commandSentUtc = null)
    {
        // The deadline starts when waiting begins, not when the move was sent.
        DateTime deadline = DateTime.UtcNow + MotionTimeout;
        bool sawMotion = false;
        while (true)
        {
            token.ThrowIfCancellationRequested();

            FairinoFeedbackData? fb = _feedback.Latest;
            // A missing or stale sample is tolerated while still connected; the loop keeps polling
            // until a fresh sample arrives or the deadline passes.
            if (fb == null || DateTime.UtcNow - fb.SampledAtUtc > FeedbackStaleAfter)
            {
                if (!_isConnected)
                {
                    throw new InvalidOperationException("Hareket sırasında Fairino FR5 bağlantısı koptu.");
                }
            }
            else
            {
                // A fault during motion is reported through RaiseFault and ends the wait with an
                // exception, which makes the sequence send STOP.
                if (fb.HasFault)
                {
                    MonitorControllerAlarm(fb);
                    throw new InvalidOperationException(
                        $"Hareket sırasında kontrolcü hataya düştü: {FairinoFeedbackData.DescribeErrorCode(fb.ErrorCode)} (ana {fb.MainErrorCode}, alt {fb.SubErrorCode}).");
                }

                // Any sample taken after the send and not marked DONE proves this move started, so
                // later DONE samples belong to it.
                if (commandSentUtc.HasValue && fb.SampledAtUtc >= commandSentUtc.Value && !fb.MotionDone)
                {
                    sawMotion = true;
                }
                // Example: for a move sent at t, a DONE sample at t+100 ms is ignored if no motion
                // was seen. One at t+650 ms is accepted, because NoMotionGrace (600 ms) has
                // passed.
                bool sentBaselineOk = !commandSentUtc.HasValue || sawMotion
                    || fb.SampledAtUtc >= commandSentUtc.Value + NoMotionGrace;
                // Arrival needs all three: DONE, a program state other than 2, and every joint
                // within tolerance.
                if (sentBaselineOk && fb.MotionDone && fb.ProgramState != 2 && IsAt(fb.Joints, target))
                {
                    return;
                }
            }

            if (DateTime.UtcNow > deadline)
            {
                throw new TimeoutException($"Fairino FR5 hedefe {MotionTimeout.TotalSeconds:F0} sn içinde varmadı: [{FormatList(target)}]");
            }

            await Task.Delay(ArrivalPollMs, token).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Compares only the first six joints. Example: 90.05 against 90 passes, but 90.2 fails the
    /// 0.1° tolerance.
    /// </summary>
    private static bool IsAt(double[] actual, double[] target)
    {
        for (int i = 0; i < 6; i++)
        {
            if (Math.Abs(actual[i] - target[i]) > ArrivalToleranceDeg)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Speed and acceleration default to 100 and are clamped to 1–100, e.g. speed 0 becomes 1. Only
    /// the first six joints are sent, followed by the Cartesian pose from forward kinematics and
    /// the blend.
    /// </summary>
    private static string BuildMoveJ(double[] joints, double[] cartesian, int? speed, int? acc, int blendMs)
    {
        int v = Clamp(speed ?? 100, 1, 100);
        int a = Clamp(acc ?? 100, 1, 100);

        return $"MoveJ({FormatList(joints.Take(6))},{FormatList(cartesian)},0,0,{v},{a},100,0,0,0,0,{blendMs},0,0,0,0,0,0,0)";
    }

    /// <summary>
    /// Invariant culture keeps the decimal separator a dot in any locale. Up to six decimals are
    /// kept and trailing zeros dropped, e.g. 12.3456789 becomes 12.345679 and 90.0 becomes 90.
    /// </summary>
    private static string FormatList(IEnumerable<double> values)
    {
        return string.Join(",", values.Select(v => v.ToString("0.######", CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// Fewer fields than expected throws FormatException, and extra fields are ignored; a
    /// non-numeric field makes double.Parse throw.
    /// </summary>
    private static double[] ParseList(string data, int expected, string command)
    {
        string[] parts = data.Split(',');
        if (parts.Length < expected)
        {
            throw new FormatException(command + " cevabı çözülemedi: " + data);
        }
        var values = new double[expected];
        for (int i = 0; i < expected; i++)
        {
            values[i] = double.Parse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture);
        }
        return values;
    }

    /// <summary>
    /// Example: Clamp(150, 1, 100) is 100 and Clamp(-3, 0, 100) is 0.
    /// </summary>
    private static int Clamp(int value, int min, int max) => Math.Min(Math.Max(value, min), max);

    /// <summary>
    /// Duplicates are judged on kind and error id only, so a new message with the same pair is not
    /// raised again until the signature is reset.
    /// </summary>
    private void RaiseFault(Abstractions.Interfaces.RobotFaultKind kind, int errorId, string command, string message)
    {
        string signature = $"{kind}|{errorId}";
        if (signature == _lastFaultSignature)
        {
            return; // aynı hata durgun akışta tick başına bir defa geliyordu (spam)
        }
        _lastFaultSignature = signature;
        Trace.WriteLine($"[FairinoFR5] RobotFault: {kind} id={errorId} cmd={command} — {message}");
        RobotFault?.Invoke(this, new Abstractions.Interfaces.RobotFaultEventArgs(kind, errorId, command, message));
    }

    /// <summary>
    /// Repeats of the current state are ignored, so neither event fires for them.
    /// </summary>
    private void SetConnectionState(Abstractions.Interfaces.RobotConnectionState state)
    {
        if (_connectionState == state)
        {
            return;
        }

        _connectionState = state;
        bool ready = state == Abstractions.Interfaces.RobotConnectionState.Ready;
        if (_isConnected != ready)
        {
            _isConnected = ready;
            ConnectionStatusChanged?.Invoke(this, ready);
        }
        ConnectionStateChanged?.Invoke(this, state);
    }

    /// <summary>
    /// Repeat calls do nothing. Disconnect runs before the clients are disposed, so the loop is
    /// cancelled and the sockets closed first.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        Disconnect();
        _command.Dispose();
        _feedback.Dispose();
    }
}
