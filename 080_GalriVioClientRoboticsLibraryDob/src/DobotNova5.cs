/*
 * Drives a six-joint arm over three TCP clients: a motion client, a feedback client whose port is
 * also used for discovery, and a dashboard client. Connect starts a background loop that does
 * several things in turn: it probes the configured address and scans local subnets when that
 * address is unreachable. It then connects the three clients, powers on, clears errors and enables
 * the arm, and polls feedback every 20 ms to update kinematics and watch for controller alarms. A
 * network error on the motion or feedback client restarts that loop. Motion goes frame by frame
 * through the SetTargets and ServoP overrides, or through a semaphore-guarded runner that sends
 * JointMovJ waypoints with Sync or streams a planned timed trajectory as ServoJ samples. Firmware
 * replies are parsed for a leading ErrorID, and a nonzero value raises a de-duplicated RobotFault
 * and, on the motion paths, a typed exception.
 */
using GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;
using GalriVio.Client.RoboticsLibrary.Abstractions.Models;
using GalriVio.Client.RoboticsLibrary.Abstractions.Networking;
using GalriVio.Client.RoboticsLibrary.DobotLibrary.Models;
using GalriVio.Client.RoboticsLibrary.DobotLibrary.Services.Tcp;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace GalriVio.Client.RoboticsLibrary.DobotLibrary.Services
{
    internal class DobotNova5 : SerialManipulator
    {
        private double CoordinateVelocityConst => 10f;
        /// <summary>
        /// With the constant at 10, the per-frame Cartesian velocity cap works out to 0.075 * 10 =
        /// 0.75.
        /// </summary>
        public override double MaxCoordinateVelocityPerFrame => 0.075 * CoordinateVelocityConst;
        private readonly double IntegralLimit = 50;

        /// <summary>
        /// Fires only when the state crosses into or out of Connected, and before
        /// ConnectionStateChanged for the same change. Both events can be raised from the
        /// thread-pool task that runs the connection loop.
        /// </summary>
        internal event EventHandler<bool>? ConnectionStatusChanged;
        internal event EventHandler<RobotConnectionState>? ConnectionStateChanged;
        /// <summary>
        /// Raised once per scan, for the first subnet that yields a responder. The found address is
        /// not written into IpAddress, so a caller must set it for the loop's next probe to use it.
        /// </summary>
        internal event EventHandler<RobotDiscoveredEventArgs>? RobotDiscovered;
        /// <summary>
        /// Raised through RaiseFault, which suppresses a fault identical to the one reported just
        /// before it.
        /// </summary>
        internal event EventHandler<RobotFaultEventArgs>? RobotFault;

        // IP her deneme dongusunde bastan uretilmek yerine alanda tutuluyor; boylece arayan taraf
        // bulunan adresi Ip'den okuyup bir sonraki baglanti icin setleyebiliyor.
        private string ipAddress = "192.168.5.1";
        /// <summary>
        /// The loop reads the backing field on every probe, so a new value takes effect on the next
        /// attempt without restarting the loop. Assigning the current value is a no-op, and null
        /// throws.
        /// </summary>
        internal string IpAddress
        {
            get => ipAddress;
            set
            {
                if (string.Equals(ipAddress, value, StringComparison.Ordinal)) return;
                ipAddress = value ?? throw new ArgumentNullException(nameof(value));
            }
        }
        /// <summary>
        /// Guards the swap of _connectionCts and _connectionTask between Connect, Disconnect and
        /// the delayed restart in RequestReconnect.
        /// </summary>
        private readonly object _connectLock = new();
        /// <summary>
        /// Sends motion commands (JointMovJ, ServoJ, CP, Sync and others); its network errors
        /// trigger a reconnect.
        /// </summary>
        private DobotMove mDobotMove = new();
        /// <summary>
        /// Records connect failures keyed by "address:port" and resets on success.
        /// </summary>
        private readonly ConnectFailureStreak _connectStreak = new("[DobotNova5]");
        /// <summary>
        /// Source of all joint, mode and alarm readings; its network errors also trigger a
        /// reconnect.
        /// </summary>
        private Feedback mFeedback = new();
        /// <summary>
        /// Carries PowerOn, ClearError, EnableRobot, SpeedFactor and ResetRobot; no network-error
        /// handler is attached to it.
        /// </summary>
        private Dashboard mDashboard = new();
        private bool _rampInitialized = false;

        private CancellationTokenSource? _connectionCts;
        private Task? _connectionTask;
        /// <summary>
        /// 0 or 1, switched with Interlocked so that a burst of network errors schedules at most
        /// one restart at a time.
        /// </summary>
        private volatile int _reconnectPending;
        /// <summary>
        /// Set true only after InitializeRobotAsync succeeds and cleared on any disconnect, fault
        /// or reconnect request. ServoP and the motion runners refuse to move while it is false.
        /// </summary>
        private volatile bool Ready;
        private bool IsConnectedInternal;
        /// <summary>
        /// Read by other threads through ConnectionState while the loop writes it.
        /// </summary>
        private RobotConnectionState _connectionState = RobotConnectionState.Disconnected;
        internal bool IsConnected => IsConnectedInternal;
        internal RobotConnectionState ConnectionState => _connectionState;

        /// <summary>
        /// During the first 2000 ms of accumulated motion a joint's ramp factor grows with elapsed
        /// time, and the clamp keeps it between 0.1 and 1.
        /// </summary>
        private const int RampUpDurationMs = 2000;
        /// <summary>
        /// The configured address gets two probes with a 2000 ms pause after each failure before
        /// the loop falls back to a subnet scan.
        /// </summary>
        private const int ConfiguredIpProbeAttempts = 2;
        private const int ConfiguredIpProbeDelayMs = 2000;
        /// <summary>
        /// Pause after a scan before the loop probes the configured address again.
        /// </summary>
        private const int RediscoveryDelayMs = 3000;
        /// <summary>
        /// Serves both as the discovery probe port and as the port the feedback client connects to.
        /// </summary>
        private const int DiscoveryPort = 30004;
        /// <summary>
        /// A discovery reply is accepted only if exactly 1440 bytes arrive and the first two bytes,
        /// read little-endian, also equal 1440.
        /// </summary>
        private const int DiscoveryPacketSize = 1440;
        /// <summary>
        /// Byte index in the discovery packet from which the robot type is read.
        /// </summary>
        private const int CRRobotTypeOffset = 1031;
        /// <summary>
        /// Mapped to "Nova 5" in ResolveModel.
        /// </summary>
        private const int NovaFiveRobotType = 103;
        /// <summary>
        /// Applies separately to the connect and to each read in a probe, so one probe can take
        /// longer than 600 ms in total.
        /// </summary>
        private const int DiscoveryProbeTimeoutMs = 600;
        /// <summary>
        /// At most 64 probes hold the semaphore at once, although a task is created for every host
        /// in the range.
        /// </summary>
        private const int DiscoveryMaxConcurrency = 64;
        /// <summary>
        /// Larger subnets are narrowed to the /24 around the local address, so each scan covers at
        /// most 1024 hosts.
        /// </summary>
        private const int DiscoveryMaxHostsPerSubnet = 1024;

        /// <summary>
        /// A snapshot older than this is returned as Stale, with its angles still included.
        /// </summary>
        internal static readonly TimeSpan FeedbackStaleAfter = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// How long the timed runner waits after the last ServoJ sample for feedback to settle
        /// within TimedArrivalToleranceDeg.
        /// </summary>
        private static readonly TimeSpan TimedArrivalTimeout = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Last fault signature sent out, which RaiseFault compares against to drop repeats.
        /// Cleared on a new connection and when a controller alarm goes away.
        /// </summary>
        private string? _lastFaultSignature;
        /// <summary>
        /// Edge flag for MonitorControllerAlarm, so that an alarm is reported once on its rising
        /// edge.
        /// </summary>
        private bool _alarmRaised;

        /// <summary>
        /// Set after the first ServoP call that passes the readiness checks. That call only
        /// computes targets, and each later call also sends ServoJ.
        /// </summary>
        private bool move = false;

        /// <summary>
        /// Elbow branch for the J2/J3 solve in SetTargets. It is latched on the first reachable
        /// frame and reset to None when the target is out of reach, so the arm does not flip
        /// between the two solutions from one frame to the next.
        /// </summary>
        enum J1J2Solution
        {
            None,
            J1_Positive,
            J1_Negative
        }
        private J1J2Solution solution = J1J2Solution.None;

        /// <summary>
        /// Each of the six joints must be within 0.3 degrees of the final timed sample to count as
        /// arrived.
        /// </summary>
        private const double TimedArrivalToleranceDeg = 0.3;
        /// <summary>
        /// Keeps the drag-mode fault to one report per drag episode; EnsureReadyForMotion clears it
        /// on any check that finds no drag mode.
        /// </summary>
        private bool _dragModeReported = false;

        /// <summary>
        /// Single-slot lock that makes concurrent RunJointSequenceAsync calls run one after
        /// another.
        /// </summary>
        private readonly SemaphoreSlim _motionLock = new(1, 1);
        /// <summary>
        /// Plans keyed by a string of every planning input; cleared wholesale once it holds 16
        /// entries.
        /// </summary>
        private readonly Dictionary<string, TimedJointTrajectory> _timedCache = new();

        internal LookAtOptions LookAtOptions { get; set; } = new();
        /// <summary>
        /// CheckLookAtModel rejects look-at motion when the modelled flange and the reported flange
        /// differ by more than this distance.
        /// </summary>
        internal const double LookAtModelToleranceMm = 5.0;

        /// <summary>
        /// Expression-bodied, so every access builds a new array of new Joint objects. Lengths are
        /// in metres, as PoseFromJoints scales positions by 1000 to get millimetres. Joint limits
        /// are ±360 degrees except J2 at ±100 and J3 at ±150.
        /// </summary>
        internal static Joint[] JointsNova =>
        [
            new(
                0,
                JointType.Rotative,
                new DhParameters(0f, -MathF.PI / 2, 0.24f, MathF.PI),
                Units.DegToRad(-360),
                Units.DegToRad(360), 0, DhConvention.Standard, 0.6
            ),
            new(
                1,
                JointType.Rotative,
                new DhParameters(0.4f, 0f, 0f, -MathF.PI / 2),
                Units.DegToRad(-100),
                Units.DegToRad(100), 0, DhConvention.Standard, 1
            ),             
            new(
                2,
                JointType.Rotative,
                new DhParameters(0.33f, 0f, 0f, 0f),
                Units.DegToRad(-150),
                Units.DegToRad(150), 0
                , DhConvention.Standard, 1
            ),
            new(
                3,
                JointType.Rotative,
                new DhParameters(0f, -MathF.PI / 2, 0.135f, -MathF.PI / 2),
                Units.DegToRad(-360),
                Units.DegToRad(360), 0, DhConvention.Standard, 30
            ),
            new(
                4,
                JointType.Rotative,
                new DhParameters(0f, MathF.PI / 2, 0.12f, 0f),
                Units.DegToRad(-360),
                Units.DegToRad(360), 0, DhConvention.Standard, 30
            ),
            new(
                5,
                JointType.Rotative,
                new DhParameters(0f, 0f, 0.09f, 0f),
                Units.DegToRad(-360),
                Units.DegToRad(360), 0, DhConvention.Standard, 30
            ),
                ];

        /// <summary>
        /// Tool offset of 0.25 m along the flange Z axis; PoseFromJoints appends it only when
        /// includeTool is true.
        /// </summary>
        internal static HomogeneousTransformationMatrix NovaEndEffectorTransform =>
            HomogeneousTransformationMatrix.CreateTranslation(0, 0, 0.250);

        /// <summary>
        /// Passes the model name, joint set and tool transform to the base class, then subscribes
        /// to network errors of the motion and feedback clients.
        /// </summary>
        internal DobotNova5() : base("Dobot Nova 5", JointsNova, NovaEndEffectorTransform)
        {
            mDobotMove.NetworkErrorEvent += OnNetworkErrorEvent_DobotMove;
            mFeedback.NetworkErrorEvent += OnNetworkErrorEvent_Feedback;
        }

        /// <summary>
        /// Calling it again cancels the running loop and starts a fresh one.
        /// </summary>
        internal void Connect() => StartConnectionLoop();

        /// <summary>
        /// Clears _connectionCts as well as cancelling it, so a reconnect scheduled by
        /// RequestReconnect finds no current token and does nothing. The loop task is not awaited,
        /// so it may still be finishing an await when the clients are closed here.
        /// </summary>
        internal void Disconnect()
        {
            lock (_connectLock)
            {
                _connectionCts?.Cancel();
                _connectionCts = null;
            }
            Ready = false;
            SetConnectionState(RobotConnectionState.Disconnected);
            DisconnectClients();
        }

        /// <summary>
        /// The same token goes to Task.Run, so a loop cancelled before it is scheduled never
        /// starts.
        /// </summary>
        private void StartConnectionLoop()
        {
            lock (_connectLock)
            {
                _connectionCts?.Cancel();
                _connectionCts = new();
                _connectionTask = Task.Run(() => ConnectionLoopAsync(_connectionCts.Token), _connectionCts.Token);
            }
        }

        /// <summary>
        /// Each pass resets to Waiting and closes all clients before probing, so every connection
        /// attempt starts from closed sockets. The loop ends only through cancellation.
        /// </summary>
        private async Task ConnectionLoopAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    Ready = false;
                    SetConnectionState(RobotConnectionState.Waiting);
                    DisconnectClients();

                    bool reachable = false;
                    // A probe can use up to about one second for ICMP plus one second for the TCP
                    // fallback, followed by the 2000 ms pause.
                    for (int attempt = 0; attempt < ConfiguredIpProbeAttempts && !token.IsCancellationRequested; attempt++)
                    {
                        if (await PingAsync(ipAddress))
                        {
                            reachable = true;
                            break;
                        }
                        await Task.Delay(ConfiguredIpProbeDelayMs, token);
                    }
                    if (token.IsCancellationRequested) break;

                    // The scan only announces what it finds. The next pass probes ipAddress again,
                    // which matters only if a RobotDiscovered handler has changed it.
                    if (!reachable)
                    {
                        await ScanAndAnnounceAsync(token);
                        if (!token.IsCancellationRequested)
                            await Task.Delay(RediscoveryDelayMs, token);
                        continue;
                    }

                    SetConnectionState(RobotConnectionState.Connecting);
                    // Holds the port of the first client that failed, or 0 when all three
                    // connected. The chain short-circuits, so if the motion client connects and
                    // the feedback client fails, the result is 30004 and the dashboard client is
                    // not tried.
                    int connectedPort =
                        !mDobotMove.Connect(ipAddress, 30003) ? 30003
                        : !mFeedback.Connect(ipAddress, DiscoveryPort) ? DiscoveryPort
                        : !mDashboard.Connect(ipAddress, 29999) ? 29999
                        : 0;

                    if (connectedPort != 0)
                    {
                        // Reports the first LastConnectError that is set; if none is, a
                        // ConnectionRefused SocketException is reported instead.
                        _connectStreak.Failed($"{ipAddress}:{connectedPort}", mDobotMove.LastConnectError ?? mFeedback.LastConnectError ?? mDashboard.LastConnectError ?? new SocketException((int)SocketError.ConnectionRefused));
                        SetConnectionState(RobotConnectionState.Waiting);
                        DisconnectClients();
                        await Task.Delay(ConfiguredIpProbeDelayMs, token);
                        continue;
                    }
                    _connectStreak.Succeeded(ipAddress);

                    // A rejected init command throws here; the general catch below marks the state
                    // Faulted and the loop retries after the pause.
                    await InitializeRobotAsync(token);
                    Ready = true;
                    // Forgetting earlier faults means problems in the new session are reported
                    // even if they match those from before the reconnect.
                    _lastFaultSignature = null;
                    _alarmRaised = false;
                    SetConnectionState(RobotConnectionState.Connected);
                    // Returns only when the token is cancelled; any other exception from feedback
                    // processing lands in the Faulted catch and the loop reconnects.
                    await RobotFeedback(token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception)
                {
                    Ready = false;
                    SetConnectionState(RobotConnectionState.Faulted);
                }

                // A cancel during this pause is outside the try, so the OperationCanceledException
                // leaves the method and the task ends as cancelled.
                if (!token.IsCancellationRequested)
                    await Task.Delay(ConfiguredIpProbeDelayMs, token);
            }
        }

        /// <summary>
        /// Power on → clear error → enable.
        /// Cevaplar <c>ErrorID,{dönüş},Cmd();</c> çerçevesinde; ErrorID sıfır değilse komut işlenmedi.
        /// </summary>
        private async Task InitializeRobotAsync(CancellationToken token)
        {
            // The fixed waits of 5, 2 and 2 seconds put roughly nine seconds between a successful
            // connect and Ready. A reply whose ErrorID cannot be parsed counts as accepted.
            string powerOn = mDashboard.PowerOn();
            if (!CheckCommandReply(nameof(mDashboard.PowerOn), powerOn))
                throw new InvalidOperationException($"PowerOn reddedildi: {powerOn}");
            await Task.Delay(5000, token);

            string clear = mDashboard.ClearError();
            if (!CheckCommandReply(nameof(mDashboard.ClearError), clear))
                throw new InvalidOperationException($"ClearError reddedildi: {clear}");
            await Task.Delay(2000, token);

            string enabled = mDashboard.EnableRobot();
            if (!CheckCommandReply(nameof(mDashboard.EnableRobot), enabled))
                throw new InvalidOperationException($"EnableRobot reddedildi: {enabled}");
            await Task.Delay(2000, token);
        }

        /// <summary>Dashboard cevabını denetler: ErrorID sıfır değilse komut işlenmemiştir ve olay yayınlar.</summary>
        private bool CheckCommandReply(string command, string reply)
        {
            // Only a parsed nonzero ErrorID counts as rejection; an empty or unparseable reply
            // returns true. For example "0,{},PowerOn();" passes, while "-2,..." is reported as
            // NotTcpMode.
            if (!TryParseErrorId(reply, out int errorId) || errorId == 0) return true;

            var kind = errorId == -2 ? RobotFaultKind.NotTcpMode : RobotFaultKind.CommandRejected;
            string message = errorId == -2
                ? "Robot TCP/IP kontrol modunda değil (online/manual modda olabilir). Lütfen robotu TCP/IP moduna alın."
                : $"Robot komutu reddetti: {command} (ErrorID={errorId}).";
            RaiseFault(kind, errorId, command, message);
            return false;
        }

        /// <summary>
        /// Parses the trimmed text before the first comma, or the whole reply when there is no
        /// comma; for example " -1,{}" yields -1. errorId is 0 whenever parsing fails.
        /// </summary>
        private static bool TryParseErrorId(string reply, out int errorId)
        {
            errorId = 0;
            if (string.IsNullOrEmpty(reply)) return false;
            int comma = reply.IndexOf(',');
            var idPart = comma >= 0 ? reply.Substring(0, comma) : reply;
            return int.TryParse(idPart.Trim(), out errorId);
        }

        private void RaiseFault(RobotFaultKind kind, int errorId, string command, string message)
        {
            // NotTcpMode and ControllerAlarm are keyed by kind alone, so repeats are dropped
            // whatever their ErrorID or command. Other kinds also include the ErrorID and command.
            // Only a repeat of the latest signature is dropped; a different fault in between lets
            // it through again.
            string signature = kind is RobotFaultKind.NotTcpMode or RobotFaultKind.ControllerAlarm ? kind.ToString() : $"{kind}|{errorId}|{command}";
            if (signature == _lastFaultSignature) return;
            _lastFaultSignature = signature;
            RobotFault?.Invoke(this, new RobotFaultEventArgs(kind, errorId, command, message));
        }

        /// <summary>
        /// Never throws: each outcome, including an exception, is returned as a JointReadResult.
        /// The copy decouples the caller from the snapshot's array. If the snapshot holds fewer
        /// than six values, Array.Copy throws and the result is Error.
        /// </summary>
        internal JointReadResult GetCurrentJoints()
        {
            try
            {
                if (!IsConnectedInternal)
                    return JointReadResult.NotConnected();

                Feedback.JointSnapshot? snapshot = mFeedback.CurrentJointSnapshot;
                if (snapshot is null)
                    return JointReadResult.NoFeedbackYet();

                TimeSpan age = DateTime.UtcNow - snapshot.SampledAtUtc;
                if (age < TimeSpan.Zero) age = TimeSpan.Zero; // saat kaymasından olası negatif küçük fark  

                double[] joints = new double[6];
                Array.Copy(snapshot.Joints, joints, 6);

                // For example, a snapshot sampled 700 ms ago comes back as Stale, since the
                // threshold is 500 ms.
                return age > FeedbackStaleAfter
                    ? JointReadResult.Stale(joints, snapshot.SampledAtUtc, age)
                    : JointReadResult.Ok(joints, snapshot.SampledAtUtc, age);
            }
            catch (Exception ex)
            {
                return JointReadResult.Error("Eklem açıları okunamadı: " + ex.Message);
            }
        }

        /// <summary>
        /// Reports an alarm when the mode is 9 or ErrorStatus is nonzero, raising a fault once on
        /// the rising edge with the mode as the ErrorID. When the alarm clears, the signature is
        /// reset so that the next alarm is reported again.
        /// </summary>
        private void MonitorControllerAlarm()
        {
            FeedbackData fb = mFeedback.feedbackData;
            bool alarm = fb.RobotMode == 9 || fb.ErrorStatus != 0;
            if (alarm && !_alarmRaised)
            {
                _alarmRaised = true;
                int mode = (int)fb.RobotMode;
                RaiseFault(RobotFaultKind.ControllerAlarm, mode, nameof(Feedback), $"Robot alarm durumunda (RobotMode={mode}, ErrorStatus={fb.ErrorStatus}). ClearError gerekebilir.");
            }
            else if (!alarm && _alarmRaised)
            {
                _alarmRaised = false;
                _lastFaultSignature = null;
            }
        }

        /// <summary>
        /// Each client is closed in its own try, so a failure in one does not stop the others from
        /// being closed.
        /// </summary>
        private void DisconnectClients()
        {
            try { mDobotMove.Disconnect(); } catch { }
            try { mFeedback.Disconnect(); } catch { }
            try { mDashboard.Disconnect(); } catch { }
        }

        private void SetConnectionStatus(bool isConnected)
        {
            if (IsConnectedInternal == isConnected) return;
            IsConnectedInternal = isConnected;
            ConnectionStatusChanged?.Invoke(this, isConnected);
        }

        /// <summary>
        /// Repeating the current state raises no events.
        /// </summary>
        private void SetConnectionState(RobotConnectionState state)
        {
            if (_connectionState == state) return;
            _connectionState = state;
            SetConnectionStatus(state == RobotConnectionState.Connected);
            ConnectionStateChanged?.Invoke(this, state);
        }

        /// <summary>
        /// Tries ICMP first. If that fails or throws, it tries a TCP connect to the dashboard port
        /// with the same timeout, and treats the host as reachable only when the helper returns
        /// null and the socket reports connected.
        /// </summary>
        private static async Task<bool> PingAsync(string ip, int timeoutMs = 1000)
        {
            // 1) ICMP (ping)
            try
            {
                using var ping = new Ping();
                var reply = await ping.SendPingAsync(ip, timeoutMs);
                if (reply.Status == IPStatus.Success) return true;
            }
            catch { /* ICMP mevcut değilse aşağıdaki TCP yedeğine geç */ }

            // 2) TCP yedeği
            try
            {
                using var tcp = new TcpClient();
                return await QuietTcpConnect.ConnectAsync(tcp, ip, 29999, timeoutMs).ConfigureAwait(false) is null && tcp.Connected;
            }
            catch { /* ikisi de olmadı */ }

            return false;
        }

        private async Task ScanAndAnnounceAsync(CancellationToken token)
        {
            // A loopback address names a robot on this machine: there is no network to search for it.
            if (IPAddress.TryParse(ipAddress, out IPAddress? configured) && IPAddress.IsLoopback(configured)) return;

            // Subnets matching the default address's /24 come first, so a robot there is found
            // before other networks are scanned. With no usable IPv4 interface there is nothing to
            // scan and the method returns without an event.
            var subnets = GetLocalSubnetsPrioritized();
            if (subnets.Count == 0) return;

            foreach (var subnet in subnets)
            {
                if (token.IsCancellationRequested) return;
                (string? robotIp, int? robotType) = await ScanSubnetAsync(subnet, token);
                // The first subnet with a responder ends the scan, and later subnets are not
                // probed.
                if (robotIp is not null)
                {
                    string? model = ResolveModel(robotType);
                    RobotDiscovered?.Invoke(this, new RobotDiscoveredEventArgs(robotIp, robotType, model));
                    return;
                }
            }
        }

        /// <summary>
        /// Tek alt ağı tarar. Bir robot bulunduğunda iptal sinyali gelir ve tüm taramalar durur.
        /// </summary>
        private async Task<(string? ip, int? robotType)> ScanSubnetAsync(SubnetRange subnet, CancellationToken token)
        {
            // Linked to the loop token so that a Disconnect stops the scan, and cancelled by the
            // first probe that finds a robot so the rest of the subnet is abandoned.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(token);
            using var sem = new SemaphoreSlim(DiscoveryMaxConcurrency);
            string? found = null;
            int foundType = -1;

            var probes = new List<Task>();
            for (uint ipNum = subnet.Start; ipNum <= subnet.End; ipNum++)
            {
                // Stops creating probe tasks once a robot has been found or the loop is cancelled.
                if (cts.IsCancellationRequested) break;

                string ip = UintToIp(ipNum);
                probes.Add(Task.Run(async () =>
                {
                    try
                    {
                        // A probe cancelled while waiting returns before the try whose finally
                        // calls Release, because it never acquired a slot.
                        await sem.WaitAsync(cts.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }

                    try
                    {
                        if (cts.IsCancellationRequested) return;

                        int? robotType = await ProbeDobotAsync(ip, cts.Token).ConfigureAwait(false);
                        if (robotType is not null)
                        {
                            // Only the first responder's address is stored. A later responder in
                            // the same moment fails the compare and changes neither the address
                            // nor the type.
                            if (Interlocked.CompareExchange(ref found, ip, null) is null)
                            {
                                Interlocked.Exchange(ref foundType, robotType.Value);
                                cts.Cancel();
                            }
                        }
                    }
                    finally
                    {
                        sem.Release();
                    }
                }));
            }

            try
            {
                // Probes return normally on cancellation, and the catch covers cancellation that
                // escapes a task.
                await Task.WhenAll(probes).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Robot bulundu, kalan sondajlar iptal edildi — bu beklenen
            }

            // foundType is -1 until a robot is found, so it is reported only together with an
            // address.
            return (found, found is null ? null : foundType);
        }

        /// <summary>
        /// Geri besleme portundan 1440 baytlık paketi okur ve robot tipi baytını döndürür.
        /// Bağlantı başarısızlığı, zaman aşımı ya da beklenmeyen paket boyunda null döner.
        /// </summary>
        private static async Task<int?> ProbeDobotAsync(string ip, CancellationToken token)
        {
            try
            {
                using var tcp = new TcpClient();
                // A non-null result from the helper means the connect failed or timed out.
                if (await QuietTcpConnect.ConnectAsync(tcp, ip, DiscoveryPort, DiscoveryProbeTimeoutMs, token).ConfigureAwait(false) is not null) return null;

                using var stream = tcp.GetStream();
                byte[] buffer = new byte[DiscoveryPacketSize];
                int total = 0;
                // Reads until exactly 1440 bytes have arrived, and each read has its own 600 ms
                // timeout. A read of zero bytes means the peer closed early, and the probe gives
                // up.
                while (total < DiscoveryPacketSize)
                {
                    int n;
                    using (var readCts = CancellationTokenSource.CreateLinkedTokenSource(token))
                    {
                        readCts.CancelAfter(DiscoveryProbeTimeoutMs);
                        n = await stream.ReadAsync(buffer.AsMemory(total, DiscoveryPacketSize - total), readCts.Token).ConfigureAwait(false);
                    }
                    if (n <= 0) return null;
                    total += n;
                }

                // For example, bytes 0xA0 and 0x05 combine to 0x05A0 = 1440 and pass; any other
                // length field rejects the packet.
                if ((buffer[0] | (buffer[1] << 8)) != DiscoveryPacketSize) return null; 
                return (int)buffer[CRRobotTypeOffset];
            }
            catch
            {
                // Failed connects, timeouts, cancellation and socket errors all make the probe
                // report no robot.
                return null;
            }
        }

        /// <summary>
        /// A type not in the table is reported as "Unknown(n)" rather than dropped; a null type
        /// gives a null model.
        /// </summary>
        private static string? ResolveModel(int? robotType) => robotType switch
        {
            null => null,
            NovaFiveRobotType => "Nova 5",
            3 => "CR3",
            31 => "CR3L",
            5 => "CR5",
            7 => "CR7",
            10 => "CR10",
            12 => "CR12",
            16 => "CR16",
            113 => "CR3V2",
            115 => "CR5V2",
            120 => "CR10V2",
            _ => $"Unknown({robotType})"
        };

        /// <summary>
        /// Yerel alt ağları listeler; 192.168.5.x alt ağları öne alınır.
        /// </summary>
        private static List<SubnetRange> GetLocalSubnetsPrioritized()
        {
            // Keeps only IPv4 addresses with a mask on interfaces that are up and not loopback.
            // Each such address adds one host range.
            var subnets = new List<SubnetRange>();

            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up) continue;
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;

                foreach (var ua in nic.GetIPProperties().UnicastAddresses)
                {
                    if (ua.Address.AddressFamily != AddressFamily.InterNetwork) continue;
                    if (ua.IPv4Mask is null) continue;

                    uint ip = IpToUint(ua.Address);
                    uint mask = IpToUint(ua.IPv4Mask);
                    if (mask == 0) continue;

                    uint network = ip & mask;
                    uint broadcast = network | ~mask;
                    // Skips /31 and /32 networks: for /31 the broadcast equals network + 1 and for
                    // /32 it equals the network, leaving no host between them.
                    if (broadcast <= network + 1) continue; 

                    uint start = network + 1;
                    uint end = broadcast - 1;
                    // A /16 spans 65534 hosts, more than 1024, so only hosts .1 to .254 of the
                    // local address's /24 are scanned.
                    if (end - start + 1 > DiscoveryMaxHostsPerSubnet)
                    {
                        uint slash24Base = ip & 0xFFFFFF00u;
                        start = slash24Base + 1;
                        end = slash24Base + 254;
                    }

                    byte[] ipBytes = ua.Address.GetAddressBytes();
                    // Preferred when the first three octets match those of the default ipAddress
                    // value.
                    bool isPreferred = ipBytes[0] == 192 && ipBytes[1] == 168 && ipBytes[2] == 5;

                    subnets.Add(new SubnetRange
                    {
                        Start = start,
                        End = end,
                        Label = $"{ua.Address}/{MaskToPrefix(mask)} via {nic.Name}",
                        IsPreferred = isPreferred
                    });
                }
            }

            // OrderByDescending is stable, so preferred ranges come first and each group keeps the
            // interface order.
            return subnets.OrderByDescending(s => s.IsPreferred).ToList();
        }

        private static uint IpToUint(IPAddress ip)
        {
            byte[] b = ip.GetAddressBytes();
            // Packs the four bytes big-endian, so an address with first byte 192 gives a value
            // with 0xC0 in the top byte. The caller must pass a four-byte IPv4 address.
            return (uint)((b[0] << 24) | (b[1] << 16) | (b[2] << 8) | b[3]);
        }

        /// <summary>
        /// Inverse of IpToUint: the top byte becomes the first octet.
        /// </summary>
        private static string UintToIp(uint ip) =>
            $"{(ip >> 24) & 0xFF}.{(ip >> 16) & 0xFF}.{(ip >> 8) & 0xFF}.{ip & 0xFF}";

        /// <summary>
        /// Counts the set bits, which equals the prefix length for a contiguous mask; 0xFFFFFF00
        /// gives 24.
        /// </summary>
        private static int MaskToPrefix(uint mask)
        {
            int bits = 0;
            while (mask != 0) { bits += (int)(mask & 1); mask >>= 1; }
            return bits;
        }

        /// <summary>
        /// Start and End are inclusive host numbers in the same packing as IpToUint.
        /// </summary>
        private sealed class SubnetRange
        {
            public uint Start;
            public uint End;
            public string Label = "";
            public long HostCount => (long)End - (long)Start + 1;
            public bool IsPreferred;
        }

        private void OnNetworkErrorEvent_Feedback(DobotClient sender, SocketError iErrCode)
        {
            // Feedback and motion errors share one path, so either one restarts the whole
            // connection.
            RequestReconnect();
        }

        private void OnNetworkErrorEvent_DobotMove(DobotClient sender, SocketError iErrCode)
        {
            RequestReconnect();
        }

        /// <summary>
        /// Clears Ready at once so motion is refused. It then waits 500 ms and restarts the loop
        /// only if the token captured here is still current and not cancelled. A Disconnect or a
        /// newer Connect within that window therefore wins. The pending flag is cleared in finally,
        /// so the next error can schedule a new restart.
        /// </summary>
        private void RequestReconnect()
        {
            if (Interlocked.CompareExchange(ref _reconnectPending, 1, 0) == 0)
            {
                Ready = false;
                CancellationTokenSource? requestCts;
                lock (_connectLock) requestCts = _connectionCts;
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await Task.Delay(500);
                        lock (_connectLock)
                        {
                            if (requestCts is null || requestCts.IsCancellationRequested || !ReferenceEquals(requestCts, _connectionCts)) return;
                            StartConnectionLoop();
                        }
                    }
                    finally
                    {
                        Interlocked.Exchange(ref _reconnectPending, 0);
                    }
                });
            }
        }

        /// <summary>
        /// Polls every 20 ms, and does nothing until the feedback client has read at least one
        /// packet. Forward kinematics run only when at least six actual joint values are present.
        /// </summary>
        private async Task RobotFeedback(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                await Task.Delay(20, token);

                if (mFeedback.DataHasRead)
                {
                    MonitorControllerAlarm();
                    if (mFeedback.feedbackData.QActual != null && mFeedback.feedbackData.QActual.Length >= 6)
                    {
                        CalculateActualForwardKinematics(mFeedback.feedbackData.QActual);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the first six angles, in degrees, as one JointMovJ without readiness or mode
        /// checks; the reply is not inspected.
        /// </summary>
        public override void JointMovJ(double[] targetAngleDegrees)
        {
            mDobotMove.JointMovJ(new JointPoint { j1 = targetAngleDegrees[0], j2 = targetAngleDegrees[1], j3 = targetAngleDegrees[2], j4 = targetAngleDegrees[3], j5 = targetAngleDegrees[4], j6 = targetAngleDegrees[5] });
        }

        /// <summary>
        /// Called once per control frame. It does nothing until actual kinematics exist and the
        /// robot is Ready.
        /// </summary>
        public override void ServoP(double[] targetAngleDegrees, bool force = false)
        {
            if (!ActualKinematicsReady) return;
            if (!Ready) return;

            targetAngleInternal = new double[targetAngleDegrees.Length];

            for (int i = 0; i < targetAngleDegrees.Length; ++i)
            {
                // A joint that has come to rest restarts its ramp timer, so it speeds up gently
                // again when it next moves.
                if (Math.Abs(Joints[i].ActualVelocityDegree) < 0.001) Joints[i].RampStartMillis = 0;

                Joints[i].RampFactor = 1;
                Joints[i].RampStartMillis += LoopTimeMs;

                if (Joints[i].RampStartMillis < RampUpDurationMs)
                    Joints[i].RampFactor = Math.Clamp(Joints[i].RampStartMillis / RampUpDurationMs, 0.1, 1);

                targetAngleInternal[i] = targetAngleDegrees[i];
            }

            // Only the first three joints are limited in velocity and acceleration here; the wrist
            // targets pass through and are only clamped to their limits below.
            for (int i = 0; i < 3; ++i)
            {
                Joint joint = Joints[i];
                double angleErrorDegree = targetAngleDegrees[i] - joint.ActualAngleDegree;
                double absAngleError = Math.Abs(angleErrorDegree);

                double rampWindowDegrees = 30.0;
                if (absAngleError < rampWindowDegrees)
                {
                    // Circular slowdown within 30 degrees of the target: factor = sqrt(30² − (30 −
                    // e)²) / 30. For e = 15 this is sqrt(675)/30 ≈ 0.87, and for e = 3 it is
                    // sqrt(171)/30 ≈ 0.44. The smaller of this and the time ramp wins.
                    double rampFactor = Math.Sqrt(rampWindowDegrees * rampWindowDegrees - (rampWindowDegrees - absAngleError) * (rampWindowDegrees - absAngleError)) / rampWindowDegrees;
                    joint.RampFactor = Math.Min(rampFactor, joint.RampFactor);
                }

                // The per-frame step cap scales with the ramp factor, while acceleration is scaled
                // only during the time ramp-up.
                double maxVelCap = joint.MaxJointAngleVelocityDegreePerFrame * joint.RampFactor;
                double baseAccel = joint.MaxJointAngleAccelerationDegreePerFrame;
                double allowedAccel = baseAccel;
                if (Joints[i].RampStartMillis < RampUpDurationMs)
                    allowedAccel *= joint.RampFactor;

                double desiredStep = Math.Clamp(angleErrorDegree, -maxVelCap, maxVelCap);
                desiredStep = Math.Clamp(desiredStep, -maxVelCap, maxVelCap);

                // Limits how much the step may change from the previous frame. With a previous
                // step of 0.5, a desired 2 and an allowed acceleration of 0.2, the step becomes
                // 0.7, then is clamped to the cap.
                double deltaV = desiredStep - joint.TargetVelocityDegree;
                if (deltaV > allowedAccel || deltaV < -allowedAccel)
                {
                    double clamped = Math.Clamp(deltaV, -allowedAccel, allowedAccel);
                    desiredStep = joint.TargetVelocityDegree + clamped;
                    desiredStep = Math.Clamp(desiredStep, -maxVelCap, maxVelCap);
                }

                // The target is measured from the actual angle, so the command stays within one
                // step of where the joint really is.
                targetAngleInternal[i] = joint.ActualAngleDegree + desiredStep;

                joint.TargetVelocityDegree = desiredStep;

                // Within 0.1 degrees the joint snaps to the exact target and its velocity resets,
                // which stops small oscillation around it.
                if (absAngleError < 0.1)
                {
                    targetAngleInternal[i] = targetAngleDegrees[i];
                    joint.TargetVelocityDegree = 0;
                }

                targetAngleInternal[i] = Math.Clamp(targetAngleInternal[i], joint.MinDegree, joint.MaxDegree);

                // A target pinned at a joint limit halves the joint's error integral.
                if (targetAngleInternal[i] == joint.MinDegree || targetAngleInternal[i] == joint.MaxDegree)
                    joint.ErrorIntegral *= 0.5;
            }

            for (int i = 0; i < targetAngleDegrees.Length; ++i)
                targetAngleInternal[i] = Math.Clamp(targetAngleInternal[i], Joints[i].MinDegree, Joints[i].MaxDegree);

            // ServoJ is sent with all six targets, each clamped to its joint limits.
            if (move)
            {
                mDobotMove.ServoJ(new JointPoint { j1 = targetAngleInternal[0], j2 = targetAngleInternal[1], j3 = targetAngleInternal[2], j4 = targetAngleInternal[3], j5 = targetAngleInternal[4], j6 = targetAngleInternal[5] });
            }

            move = true;
        }

        public override void StopInternal()
        {
        }

        /// <summary>
        /// Writes six joint targets into the array in degrees. J1 comes from targetPoint, J2 and J3
        /// from targetPointNextStep, J4 and J5 from the look-at point, and J6 from a point far
        /// along world +Z. Every frame transform except the one built at the new J1 angle uses
        /// actual angles, or the last ServoP commands.
        /// </summary>
        public override void SetTargets(ref double[] targetAngleDegrees, TranslationMatrix targetPoint, TranslationMatrix targetPointNextStep, TranslationMatrix lookAtTargetPoint)
        {
            TranslationMatrix targetPointLocal = Joints[0].ActualWorldTransform.Inverse() * targetPoint;
            // When the target lies within 0.01 m of joint 0's axis, its heading is undefined, so
            // J1 keeps its existing value.
            TranslationMatrix targetPointS1 = new TranslationMatrix(targetPointLocal.X, 0, targetPointLocal.Z);

            if (targetPointS1.Magnitude < 0.01)
            {
                targetAngleDegrees[0] = targetAngleDegrees[0];
            }
            else
            {
                double currentTheta1Radians = Math.Atan2(targetPoint.Y, targetPoint.X);
                double actualTheta1 = Joints[0].ActualAngleRadian;
                double adjTheta = currentTheta1Radians;

                // Shifts the heading by π until it is within 90 degrees of the actual J1, so the
                // arm may reach over backwards rather than swing far. For example, with actual 0
                // and a heading of 170 degrees, 170 − 180 gives −10 degrees.
                if (targetPointLocal.X > 0)
                {
                    while (actualTheta1 - adjTheta < -Math.PI / 2) adjTheta -= Math.PI;
                    while (actualTheta1 - adjTheta > Math.PI / 2) adjTheta += Math.PI;
                }
                else
                {
                    while (actualTheta1 > adjTheta + Math.PI / 2) adjTheta += Math.PI;
                    while (actualTheta1 < adjTheta - Math.PI / 2) adjTheta -= Math.PI;
                }

                // The result is normalised into (−180, 180].
                targetAngleDegrees[0] = Units.RadToDeg(adjTheta);
                while (targetAngleDegrees[0] > 180) targetAngleDegrees[0] -= 360;
                while (targetAngleDegrees[0] < -180) targetAngleDegrees[0] += 360;
            }

            // Upper and forearm lengths for the triangle solve, taken from the A parameters of
            // joints 1 and 2.
            var a = Joints[1].Dh.A;
            var b = Joints[2].Dh.A;

            // Built at the new J1 angle, so the next-step target is expressed in the shoulder
            // frame the arm is about to take.
            HomogeneousTransformationMatrix S1toS0 = Joints[0].CalculateTransformMatrix(Units.DegToRad(targetAngleDegrees[0]));
            HomogeneousTransformationMatrix S0toS1 = S1toS0.Inverse();

            TranslationMatrix targetPointS0wrtS1 = S0toS1 * targetPoint;
            TranslationMatrix targetPointNextStepS0wrtS1 = S0toS1 * targetPointNextStep;

            TranslationMatrix targetPointNextStepS0wrtS1Projection = targetPointNextStepS0wrtS1.ProjectionXY;

            double theta2S1;

            // The sign of the X component of that frame's Z axis chooses which of two atan2 forms
            // gives the shoulder direction to the target.
            if (S1toS0.ZAxis.X >= 0)
                theta2S1 = Math.Atan2(targetPointNextStepS0wrtS1.X, -targetPointNextStepS0wrtS1.Y);
            else
                theta2S1 = -Math.Atan2(-targetPointNextStepS0wrtS1.X, -targetPointNextStepS0wrtS1Projection.Y);

            targetAngleDegrees[1] = Units.RadToDeg(theta2S1);
            // When the target is beyond the arm's reach, J2 points straight at it and J3 stays at
            // 0.
            targetAngleDegrees[2] = 0;
            //6-DOF
            if (targetPointNextStepS0wrtS1Projection.Magnitude < a + b)
            {
                // Both angles come from the triangle formed by the two links and the projected
                // distance to the target.
                double tmp_alpha = Units.RadToDeg(TrigonometryMath.CosinusTheoremFindAngle(targetPointNextStepS0wrtS1Projection.Magnitude, a, b));
                double tmp_beta = Units.RadToDeg(Math.PI - TrigonometryMath.CosinusTheoremFindAngle(a, b, targetPointNextStepS0wrtS1Projection.Magnitude));

                // The branch is latched from the sign of the straight-line J2 angle on the first
                // reachable frame.
                if (solution == J1J2Solution.None)
                {
                    if (targetAngleDegrees[1] > 0)
                        solution = J1J2Solution.J1_Positive;
                    else
                        solution = J1J2Solution.J1_Negative;
                }

                if (solution == J1J2Solution.J1_Positive)
                {
                    targetAngleDegrees[1] -= tmp_alpha;
                    targetAngleDegrees[2] += tmp_beta;
                }
                else
                {
                    targetAngleDegrees[1] += tmp_alpha;
                    targetAngleDegrees[2] -= tmp_beta;
                }

                targetAngleDegrees[1] = Math.Clamp(targetAngleDegrees[1], Joints[1].MinDegree, Joints[1].MaxDegree);

                // J3 is then recomputed by aiming at the target from the frame after the new J2,
                // using the actual J1 transform, and clamped to its limits.
                HomogeneousTransformationMatrix S2toS1wrtS1 = Joints[1].CalculateTransformMatrix(Units.DegToRad(targetAngleDegrees[1]));
                HomogeneousTransformationMatrix S2toS0wrtS0 = Joints[0].ActualWorldTransform * S2toS1wrtS1;
                HomogeneousTransformationMatrix S0toS2wrtS2 = S2toS0wrtS0.Inverse();

                TranslationMatrix targetPointNextStepS2wrtS2 = S0toS2wrtS2 * targetPointNextStep;
                double tmp_theta = Math.Atan2(targetPointNextStepS2wrtS2.Y, targetPointNextStepS2wrtS2.X);
                targetAngleDegrees[2] = Units.RadToDeg(tmp_theta);

                targetAngleDegrees[2] = Math.Clamp(targetAngleDegrees[2], Joints[2].MinDegree, Joints[2].MaxDegree);
            }
            else
                solution = J1J2Solution.None;

            // Uses the last ServoP commands for J2 and J3, not the values just computed, to find
            // where the wrist will be.
            HomogeneousTransformationMatrix s3toS0 = Joints[0].ActualWorldTransform * Joints[1].CalculateTransformMatrix(Units.DegToRad(targetAngleInternal[1])) * Joints[2].CalculateTransformMatrix(Units.DegToRad(targetAngleInternal[2]));
            TranslationMatrix lookAtTargetPointInCurrentS3 = s3toS0.Inverse() * lookAtTargetPoint;
            TranslationMatrix vx = Joints[2].ActualWorldTransform.GetEulerAnglesXYZ();

            // J4 turns the look-at point onto the Y axis of that frame, offset by −90 degrees.
            double tmp_alpha_7 = Math.Atan2(lookAtTargetPointInCurrentS3.Y, lookAtTargetPointInCurrentS3.X);
            targetAngleDegrees[3] = Units.RadToDeg(tmp_alpha_7 - (Math.PI / 2));

            HomogeneousTransformationMatrix s4toS0_2 = Joints[2].ActualWorldTransform;
            HomogeneousTransformationMatrix s4toS0 = Joints[3].CalculateTransformMatrix(Units.DegToRad(targetAngleDegrees[3]));
            s4toS0 = s4toS0_2 * s4toS0;

            // If the resulting wrist frame's Z axis points downward, J4 is turned half a turn to
            // flip it up, and is then wrapped into (−180, 180].
            if (s4toS0.ZAxis.Z < 0)
                targetAngleDegrees[3] += 180;

            while (targetAngleDegrees[3] > 180) targetAngleDegrees[3] -= 360;
            while (targetAngleDegrees[3] < -180) targetAngleDegrees[3] += 360;

            // J5 aims from the actual joint-3 frame, offset by +90 degrees, and is wrapped the
            // same way.
            TranslationMatrix lookAtTargetPointInCurrentS4 = Joints[3].ActualWorldTransform.Inverse() * lookAtTargetPoint;

            double tmp_alpha_8 = Math.Atan2(lookAtTargetPointInCurrentS4.Y, lookAtTargetPointInCurrentS4.X);
            targetAngleDegrees[4] = Units.RadToDeg(tmp_alpha_8 + (Math.PI / 2));

            while (targetAngleDegrees[4] > 180) targetAngleDegrees[4] -= 360;
            while (targetAngleDegrees[4] < -180) targetAngleDegrees[4] += 360;

            // A point far along world +Z makes J6 keep the camera roll referenced to world
            // vertical.
            TranslationMatrix lookAtTargetPointInCurrentS5 = Joints[4].ActualWorldTransform.Inverse() * new TranslationMatrix(0, 0, 99999);
            double tmp_alpha_9 = Math.Atan2(lookAtTargetPointInCurrentS5.Y, lookAtTargetPointInCurrentS5.X);
            targetAngleDegrees[5] = Units.RadToDeg(tmp_alpha_9 - (Math.PI / 2));
        }

        public override void SetSpeed(int speed)
        {
            // Sets the controller's global speed factor; the reply is not checked here, unlike in
            // RunJointSequenceCoreAsync.
            mDashboard.SpeedFactor(speed);
        }

        /// <summary>
        /// Pass-throughs to the motion client; like SetSpeed, they ignore the reply.
        /// </summary>
        internal void SetCP(int ratio)
        {
            mDobotMove.CP(ratio);
        }

        internal void SetAccJ(int ratio)
        {
            mDobotMove.AccJ(ratio);
        }

        internal void RunScript(string projectName)
        {
            mDobotMove.RunScript(projectName);
        }

        /// <summary>
        /// Owns the Dobot command port for one multi-waypoint action. Calls are serialized: if a new action
        /// arrives while one is running, it waits for the current one to finish.
        /// Each waypoint is a single JointMovJ; a Sync follows waypoints with a DwellMs (plus a wall-clock
        /// hold) and the last waypoint. Firmware replies are checked: rejections come back as an ErrorID
        /// instead of a thrown socket error.
        /// </summary>
        internal async Task RunJointSequenceAsync(IReadOnlyList<JointWaypoint> waypoints, int? speedFactor, int? cp, CancellationToken token, double? rollOverride = null, double[]? lookAtOverride = null)
        {
            // An empty or null sequence returns before taking the motion lock.
            if (waypoints is null || waypoints.Count == 0) return;

            // Cancellation while waiting throws before the try, so Release is not called for a
            // slot that was never taken.
            await _motionLock.WaitAsync(token).ConfigureAwait(false);
            try
            {
                EnsureReadyForMotion();

                // A per-call look-at target overrides the LookAtTarget property; null for both
                // means no look-at.
                double[]? lookAt = lookAtOverride ?? LookAtTarget;
                LookAtOptions options = LookAtOptions.With(rollOverride);

                double[]? qActual = mFeedback.feedbackData.QActual;
                // A private copy of the current joints, or null when feedback has fewer than six
                // values, used as the reference for wrist wrapping.
                double[]? current = qActual is { Length: >= 6 } ? (double[])qActual.Clone() : null;

                // Bakış kapalıyken rulo ofseti J6'ya eklenir ve bilek eklemi sarılır.
                double roll = rollOverride ?? 0;
                if (lookAt is null && (roll != 0 || waypoints.Any(w => w.CameraRollDeg is not null)))
                    waypoints = Nova5Kinematics.Profile.WrapWristSequence(AddJ6Offset(waypoints, roll), current);

                // The timed path is taken only when it is enabled and at least one waypoint
                // carries a duration; otherwise durations are ignored.
                if (TimedExecutionEnabled && waypoints.Any(w => w.DurationMs is not null))
                {
                    await RunTimedSequenceAsync(waypoints, lookAt, options, token).ConfigureAwait(false);
                    return;
                }

                // The wrist solve runs on the whole sequence first, then wrapping and a limit
                // check. Either can throw before any motion is sent.
                if (lookAt is not null)
                {
                    waypoints = await ApplyLookAtAsync(waypoints, lookAt, options, token).ConfigureAwait(false);
                    waypoints = Nova5Kinematics.Profile.WrapWristSequence(waypoints, current);
                    Nova5Kinematics.Profile.ThrowIfWristOutOfLimits(waypoints, options);
                }

                await RunJointSequenceCoreAsync(waypoints, speedFactor, cp, token).ConfigureAwait(false);
            }
            finally
            {
                _motionLock.Release();
            }
        }

        /// <summary>
        /// Son planlanan zaman tabanlı yörünge (tanılama için).
        /// </summary>
        internal TimedJointTrajectory? LastTimedPlan { get; private set; }

        /// <summary>
        /// Zaman tabanlı yörüngeyi dışarıdan planlar; sonuç önbelleğe alınır.
        /// </summary>
        internal Task<TimedJointTrajectory> PrepareTimedAsync(IReadOnlyList<JointWaypoint> waypoints, double[]? lookAt, CancellationToken token, double? rollOverride = null) =>
            PrepareTimedAsync(waypoints, lookAt, LookAtOptions.With(rollOverride), token);

        /// <summary>
        /// Joint values enter the key rounded to four decimals, so 12.34561 and 12.34564 share a
        /// plan. The lock covers only lookup and insert, while planning runs outside it.
        /// </summary>
        private async Task<TimedJointTrajectory> PrepareTimedAsync(IReadOnlyList<JointWaypoint> waypoints, double[]? lookAt, LookAtOptions options, CancellationToken token)
        {
            var key = new System.Text.StringBuilder(lookAt is null ? "-" : string.Join(",", lookAt));
            key.Append('|').Append(options.RollOffsetDeg.ToString(System.Globalization.CultureInfo.InvariantCulture));
            foreach (var w in waypoints)
            {
                key.Append('|').Append(w.Joints is null ? "null" : string.Join(",", w.Joints.Select(v => v.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture))))
                   .Append(';').Append(w.DurationMs).Append(';').Append(w.SpeedJ).Append(';').Append(w.DwellMs).Append(';').Append(w.CameraRollDeg?.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            lock (_timedCache)
                if (_timedCache.TryGetValue(key.ToString(), out var hit)) return hit;

            var trajectory = await TimedJointTrajectory.PlanAsync(
                waypoints,
                lookAt,
                options,
                (q, _) => Task.FromResult(PoseFromJoints(q, true)),
                Nova5Kinematics.Limits,
                token).ConfigureAwait(false);
            // A time scale above 1 means the planner stretched the motion to respect the speed
            // limits, and this is logged with the peak speeds.
            if (trajectory.TimeScale > 1.0)
                Trace.WriteLine($"[DobotNova5] Zaman tabanlı hareket hız sınırı yüzünden toplam {trajectory.TimeScale:F2} kat uzatıldı (tepe eklem {trajectory.PeakJointSpeed:F0}°/s, kamera {trajectory.PeakTcpSpeed:F0} mm/s).");

            lock (_timedCache)
            {
                if (_timedCache.Count >= 16)
                    _timedCache.Clear();
                _timedCache[key.ToString()] = trajectory;
            }
            return trajectory;
        }

        /// <summary>
        /// Zaman tabanlı koşucu: önce ilk örneğe eklem hareketiyle gidilir, ardından planın örnekleri
        /// sabit periyotta ServoJ ile gönderilir ve son örneğe varış beklenir.
        /// </summary>
        private async Task RunTimedSequenceAsync(IReadOnlyList<JointWaypoint> waypoints, double[]? lookAt, LookAtOptions options, CancellationToken token)
        {
            // The look-at gate runs before planning, so a model mismatch is reported before
            // anything moves.
            if (!Ready) throw new InvalidOperationException("Robot hazır değil (bağlı/enabled değil).");

            if (lookAt is not null)
            {
                string? modelGate = CheckLookAtModel();
                if (modelGate is not null)
                {
                    RaiseFault(RobotFaultKind.CommandRejected, 0, "LookAt", modelGate + " Bakışlı hareket gönderilmedi.");
                    throw new InvalidOperationException(modelGate + " Bakışlı hareket gönderilmedi.");
                }
            }

            TimedJointTrajectory plan = await PrepareTimedAsync(waypoints, lookAt, options, token).ConfigureAwait(false);
            LastTimedPlan = plan;
            IReadOnlyList<double[]> samples = plan.Samples;

            // Moves to the first sample with a JointMovJ, at the start waypoint's SpeedJ and AccJ
            // or 30 for each. As the only waypoint it is followed by Sync, so streaming begins
            // from that pose.
            var start = waypoints[0];
            await RunJointSequenceCoreAsync(
                new[] { new JointWaypoint(samples[0], start.SpeedJ ?? 30, start.AccJ ?? 30, 0) },
                null,
                null,
                token).ConfigureAwait(false);

            try
            {
                // Runs on a dedicated thread. Each sample i is due at i × period from the
                // stopwatch start, so a slow send does not push back later deadlines; with a 0.01
                // s period, sample 10 is due at 0.1 s. It sleeps while more than 2 ms remain and
                // spins for the rest.
                await Task.Factory.StartNew(() =>
                {
                    Stopwatch clock = Stopwatch.StartNew();
                    double period = plan.SamplePeriodS;
                    for (int i = 1; i < samples.Count; ++i)
                    {
                        token.ThrowIfCancellationRequested();
                        string reply = mDobotMove.ServoJ(ToJointPoint(samples[i]));
                        if (!CheckCommandReply(nameof(mDobotMove.ServoJ), reply))
                            throw Rejected(nameof(mDobotMove.ServoJ), reply);

                        double deadline = i * period;
                        while (clock.Elapsed.TotalSeconds < deadline)
                        {
                            if (deadline - clock.Elapsed.TotalSeconds > 0.002) Thread.Sleep(1);
                            else Thread.SpinWait(50);
                        }
                    }
                }, token, TaskCreationOptions.LongRunning, TaskScheduler.Default).ConfigureAwait(false);
            }
            catch
            {
                // Any rejection, cancellation or error during streaming sends ResetRobot before
                // the exception goes on, so the arm is not left mid-trajectory.
                try { mDashboard.ResetRobot(); } catch (Exception) { }
                throw;
            }

            // Polls feedback every 20 ms until all six joints are within 0.3 degrees of the last
            // sample, or throws TimeoutException after 5 s.
            double[] last = samples[samples.Count - 1];
            DateTime deadlineUtc = DateTime.UtcNow + TimedArrivalTimeout;
            while (true)
            {
                token.ThrowIfCancellationRequested();
                double[]? q = mFeedback.feedbackData.QActual;
                if (q is { Length: >= 6 } && Enumerable.Range(0, 6).All(i => Math.Abs(q[i] - last[i]) <= TimedArrivalToleranceDeg))
                {
                    return;
                }
                if (DateTime.UtcNow > deadlineUtc)
                    throw new TimeoutException($"Dobot zaman tabanlı hareketin sonuna {TimedArrivalTimeout.TotalSeconds:F0} sn içinde varmadı.");
                await Task.Delay(20, token).ConfigureAwait(false);
            }
        }

        internal double[]? LookAtTarget { get; set; }
        internal double LookAtMaxStepDeg { get; set; }
        internal bool TimedExecutionEnabled { get; set; }

        /// <summary>
        /// Returns null when look-at may proceed, otherwise the reason. Tool and user frames must
        /// both be 0 so that the reported tool vector is the bare flange. The modelled flange,
        /// computed without the tool, must then be within 5 mm of it; an offset of (3, 4, 0) is
        /// exactly 5 mm and passes.
        /// </summary>
        internal string? CheckLookAtModel()
        {
            FeedbackData fb = mFeedback.feedbackData;
            if (fb.QActual is not { Length: >= 6 } || fb.ToolVectorActual is not { Length: >= 3 })
                return "Geri besleme yok: eklem açıları ya da takım pozu okunamadı.";

            if (fb.Tool != 0 || fb.User != 0)
                return $"Kontrolcüde takım/kullanıcı koordinatı 0 değil (Tool={fb.Tool}, User={fb.User}); model flanşla karşılaştırılamaz.";

            double[] modelFlange = PoseFromJoints(fb.QActual, false).PositionMm;
            double dx = modelFlange[0] - fb.ToolVectorActual[0];
            double dy = modelFlange[1] - fb.ToolVectorActual[1];
            double dz = modelFlange[2] - fb.ToolVectorActual[2];
            double distance = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (distance > LookAtModelToleranceMm)
                return $"Kütüphanenin Dobot modeli robotla tutmuyor: flanş konumu farkı {distance:F1} mm (eşik {LookAtModelToleranceMm} mm). " +
                       $"Model ({modelFlange[0]:F1}, {modelFlange[1]:F1}, {modelFlange[2]:F1}) · robot ({fb.ToolVectorActual[0]:F1}, {fb.ToolVectorActual[1]:F1}, {fb.ToolVectorActual[2]:F1}) mm.";

            Trace.WriteLine($"[DobotNova5] Bakış kapısı geçti: model-robot flanş farkı {distance:F2} mm.");
            return null;
        }

        /// <summary>
        /// Chains standard DH transforms, each joint's angle added to its DH theta offset, over the
        /// first six entries of jointsDeg. The translation is returned in millimetres and the
        /// rotation unchanged.
        /// </summary>
        internal CartesianPose PoseFromJoints(double[] jointsDeg, bool includeTool)
        {
            HomogeneousTransformationMatrix t = HomogeneousTransformationMatrix.Identity;
            for (int i = 0; i < 6; i++)
            {
                DhParameters dh = Joints[i].Dh;
                double th = dh.Theta + Units.DegToRad(jointsDeg[i]);
                double ct = Math.Cos(th), st = Math.Sin(th);
                double ca = Math.Cos(dh.Alpha), sa = Math.Sin(dh.Alpha);
                t = t * new HomogeneousTransformationMatrix(
                    ct, -st * ca, st * sa, dh.A * ct,
                    st, ct * ca, -ct * sa, dh.A * st,
                    0, sa, ca, dh.D,
                    0, 0, 0, 1);
            }
            if (includeTool) t = t * EndEffectorTransform;
            RotationMatrix r = t.Rotation;
            return new CartesianPose(
                [t.Translation.X * 1000.0, t.Translation.Y * 1000.0, t.Translation.Z * 1000.0],
                new double[,]
                {
                    { r.R11, r.R12, r.R13 },
                    { r.R21, r.R22, r.R23 },
                    { r.R31, r.R32, r.R33 }
                });
        }

        /// <summary>
        /// Index 5 is J6, so the roll offset is added to the last joint of each waypoint.
        /// </summary>
        internal static IReadOnlyList<JointWaypoint> AddJ6Offset(IReadOnlyList<JointWaypoint> waypoints, double rollDeg) =>
            RobotKinematicsProfile.AddJointOffset(waypoints, 5, rollDeg);

        internal long RobotModeValue => mFeedback.feedbackData.RobotMode;

        /// <summary>
        /// Eklem açıları ve robot modu tek bir geri besleme örneğinden birlikte okunur.
        /// </summary>
        internal (double[]? Joints, long RobotMode) FeedbackSnapshot()
        {
            // A single read of feedbackData supplies both the joints and the mode. The clone keeps
            // the caller's array separate from later feedback.
            FeedbackData fb = mFeedback.feedbackData;
            var q = fb.QActual;
            return (q is { Length: >= 6 } ? (double[])q.Clone() : null, fb.RobotMode);
        }

        /// <summary>
        /// Counts only mode 9, whereas MonitorControllerAlarm also counts a nonzero ErrorStatus.
        /// </summary>
        internal bool HasAlarm => RobotModeValue == 9;

        /// <summary>
        /// Komut göndermeden önce robotun hareket için hazır olduğunu denetler; sürükleme modu,
        /// alarm ve etkin olmama durumları ayrı hatalarla bildirilir.
        /// </summary>
        private void EnsureReadyForMotion()
        {
            // Checks run in order: not Ready, drag mode (6 or 8), alarm (9), not enabled (4). Drag
            // mode throws every time but is reported as a fault only once per episode.
            if (!Ready)
                throw new InvalidOperationException("Robot hazır değil (bağlı/etkin değil). Bağlantıyı ve robotun etkin (enable) olduğunu kontrol edin.");

            long mode = RobotModeValue;
            if (mode is 6 or 8)
            {
                if (!_dragModeReported)
                {
                    RaiseFault(RobotFaultKind.CommandRejected, (int)mode, "Motion", "Robot sürükleme (elle öğretme) modunda olduğu için uygulama onu hareket ettiremiyor. Robottaki ya da DobotStudio Pro'daki sürükleme modunu kapatın, sonra tekrar deneyin." + $" (robot modu {mode})");
                    _dragModeReported = true;
                }
                throw new DobotDragModeException(mode);
            }
            _dragModeReported = false;

            if (mode == 9)
                throw new InvalidOperationException("Robot alarm durumunda: hareket gönderilmedi. Önce hatayı temizleyin (ClearError) ve robotun etkin olduğunu kontrol edin.");
            if (mode == 4)
                throw new InvalidOperationException("Robot etkin değil (robot modu 4): hareket gönderilmedi. Robotu etkinleştirin (enable) ya da uygulamadan yeniden bağlanın.");
        }

        /// <summary>
        /// Called after CheckCommandReply has rejected a reply. ErrorID -2 maps to the TCP-mode
        /// exception and any other value to a general rejection that includes the reply text.
        /// </summary>
        private static Exception Rejected(string command, string reply)
        {
            TryParseErrorId(reply, out int errorId);
            if (errorId == -2) return new DobotNotTcpModeException(command, reply);
            return new DobotCommandRejectedException(errorId, command, reply, $"Dobot komutu reddetti: {command} — {DobotCommandRejectedException.Describe(errorId)} (ErrorID={errorId}). Cevap: {reply}");
        }

        /// <summary>
        /// Stop = ResetRobot(). Cevap denetlenir; komut gönderilemezse false döner.
        /// </summary>
        internal Task<bool> StopAsync()
        {
            // Runs ResetRobot on the thread pool. It returns false both for a rejected reply and
            // for a send that threw, and traces the exception in that case.
            return Task.Run(() =>
            {
                try
                {
                    string reply = mDashboard.ResetRobot();
                    return CheckCommandReply(nameof(mDashboard.ResetRobot), reply);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("[DobotNova5] ResetRobot gönderilemedi: " + ex.GetType().Name + ": " + ex.Message);
                    return false;
                }
            });
        }

        private async Task<IReadOnlyList<JointWaypoint>> ApplyLookAtAsync(IReadOnlyList<JointWaypoint> waypoints, double[] lookAt, LookAtOptions options, CancellationToken token)
        {
            string? modelGate = CheckLookAtModel();
            if (modelGate is not null)
            {
                RaiseFault(RobotFaultKind.CommandRejected, 0, "LookAt", modelGate + " Bakışlı hareket gönderilmedi.");
                throw new InvalidOperationException(modelGate + " Bakışlı hareket gönderilmedi.");
            }

            // The gate above has already required at least six actual joint values, so this clone
            // is the current pose the solver starts from.
            double[] currentJoints = (double[])mFeedback.feedbackData.QActual.Clone();
            return await LookAtWristSolver.ApplyToSequenceAsync(
                waypoints,
                currentJoints,
                lookAt,
                (q, _) => Task.FromResult(PoseFromJoints(q, true)),
                options,
                LookAtMaxStepDeg,
                token).ConfigureAwait(false);
        }

        /// <summary>
        /// Goes through the full runner, so the motion lock, readiness checks and any active
        /// LookAtTarget all apply to this single move.
        /// </summary>
        internal Task MoveToJointsAsync(double[] joints, int? speedJ, int? accJ, CancellationToken token) =>
            RunJointSequenceAsync([new JointWaypoint(joints, speedJ, accJ, 0)], null, null, token);

        /// <summary>
        /// Checks readiness again, which also covers the move to the first sample of the timed
        /// path. The speed factor is clamped to 1–100, while the sequence-level CP is sent as
        /// given.
        /// </summary>
        private async Task RunJointSequenceCoreAsync(IReadOnlyList<JointWaypoint> waypoints, int? speedFactor, int? cp, CancellationToken token)
        {
            EnsureReadyForMotion();

            if (speedFactor is not null)
            {
                string speedReply = mDashboard.SpeedFactor(Math.Max(1, Math.Min(100, speedFactor.Value)));
                if (!CheckCommandReply(nameof(mDashboard.SpeedFactor), speedReply)) throw Rejected(nameof(mDashboard.SpeedFactor), speedReply);
            }

            // Remembers the last CP sent so that waypoints repeating it do not send it again.
            int? sentCp = null;
            if (cp is not null)
            {
                string cpReply = mDobotMove.CP(cp.Value);
                if (!CheckCommandReply(nameof(mDobotMove.CP), cpReply)) throw Rejected(nameof(mDobotMove.CP), cpReply);
                sentCp = cp.Value;
            }

            for (int i = 0; i < waypoints.Count; i++)
            {
                token.ThrowIfCancellationRequested();
                JointWaypoint waypoint = waypoints[i];

                // CP yalnızca son gönderilen değerden farklıysa yeniden gönderilir.
                if (waypoint.Joints is not null && waypoint.Cp != null && waypoint.Cp != sentCp)
                {
                    // A per-waypoint CP is clamped to 0–100 before sending.
                    int ratio = Math.Max(0, Math.Min(100, waypoint.Cp.Value));
                    string cpReply = mDobotMove.CP(ratio);
                    if (!CheckCommandReply(nameof(mDobotMove.CP), cpReply)) throw Rejected(nameof(mDobotMove.CP), cpReply);
                    sentCp = waypoint.Cp.Value;
                }

                // A waypoint without joints is a pure pause: it waits DwellMs and sends no motion
                // or Sync.
                if (waypoint.Joints is null)
                {
                    if (waypoint.DwellMs > 0) await Task.Delay(waypoint.DwellMs, token);
                    continue;
                }

                string jReply = mDobotMove.JointMovJ(ToJointPoint(waypoint.Joints), waypoint.SpeedJ, waypoint.AccJ);
                if (!CheckCommandReply(nameof(mDobotMove.JointMovJ), jReply)) throw Rejected(nameof(mDobotMove.JointMovJ), jReply);

                // Sync follows dwell waypoints and the last waypoint, and the dwell delay starts
                // only after the Sync reply.
                bool isLast = i == waypoints.Count - 1;
                if (waypoint.DwellMs > 0 || isLast)
                {
                    string syncReply = mDobotMove.Sync();
                    if (!CheckCommandReply(nameof(mDobotMove.Sync), syncReply)) throw Rejected(nameof(mDobotMove.Sync), syncReply);
                    if (waypoint.DwellMs > 0) await Task.Delay(waypoint.DwellMs, token);
                }
            }
        }

        /// <summary>
        /// Requires at least six values, and any extra values are ignored.
        /// </summary>
        private static JointPoint ToJointPoint(double[] j)
        {
            if (j is null || j.Length < 6)
                throw new ArgumentException("Joint dizisi 6 eleman olmalı.", nameof(j));
            return new JointPoint { j1 = j[0], j2 = j[1], j3 = j[2], j4 = j[3], j5 = j[4], j6 = j[5] };
        }

        /// <summary>
        /// Sends a Cartesian target as x, y, z, rx, ry, rz from the first six values; the reply is
        /// not checked.
        /// </summary>
        internal void MovJ(double[] descartesPoint)
        {
            mDobotMove.MovJ(new DescartesPoint { x = descartesPoint[0], y = descartesPoint[1], z = descartesPoint[2], rx = descartesPoint[3], ry = descartesPoint[4], rz = descartesPoint[5] });
        }

        internal void MovL(double[] descartesPoint) 
        {
            mDobotMove.MovL(new DescartesPoint { x = descartesPoint[0], y = descartesPoint[1], z = descartesPoint[2], rx = descartesPoint[3], ry = descartesPoint[4], rz = descartesPoint[5] });
        }

        internal void ClearError() 
        {
            // Sent without checking the reply, unlike the ClearError step during initialization.
            mDashboard.ClearError();
        }

        ~DobotNova5()
        {
            // Cancels the loop and closes the clients when the object is finalized.
            Disconnect();
        }
    }
}
