// Stand-in for a Fairino FR5 controller, part of the robot arm stand-in (stubs/RobotArm). Port 8080 takes command
// frames "/f/bIII{counter}III{command id}III{length}III{data}III/b/f" and answers each with a frame of the same
// counter and id whose data is 1 (done), another code (refused: 0), or the query's answer; port 8083 streams a
// status packet every 8 ms (0x5A5A head, counter, data length, data, checksum) with program and robot state,
// error codes, robot mode, joint angles, emergency stop and the motion-done flag. The arm is in manual mode (1)
// until Mode(0) and disabled until RobotEnable(1); MoveJ queues a move (refused outside the FR5 joint limits),
// STOP drops the queue, GetForwardKin answers the flange pose, ServoJ takes its pose at once and is answered only
// while SetServoJRpyEnable(1) is on.
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GalriVio.Client.RoboticsLibrary.Abstractions.Models;
using GalriVio.Client.RoboticsLibrary.FairinoLibrary.Models;
using GalriVio.Client.RoboticsLibrary.FairinoLibrary.Services;

namespace RobotArm;

public sealed class FairinoArm : IDisposable
{
    public const int CommandPort = 8080;
    public const int StatusPort = 8083;

    private const string FrameStart = "/f/b";
    private const string FrameEnd = "/b/f";
    private const string Separator = "III";
    private const string Done = "1";
    private const string Refused = "0";

    private readonly List<TcpListener> _listeners = new();
    private readonly CancellationTokenSource _stop = new();
    private volatile int _robotMode = 1;
    private volatile bool _enabled;
    private volatile bool _servoReplies = true;

    public FairinoArm(IPAddress address)
    {
        Motion = new ArmMotion(Fr5Kinematics.JointLimitsDeg, [0, -90, 90, -90, -90, 0]);
        foreach (var (port, serve) in new (int, Func<NetworkStream, Task>)[] { (CommandPort, ServeCommandsAsync), (StatusPort, ServeStatusAsync) })
        {
            var listener = new TcpListener(address, port);
            listener.Start();
            _listeners.Add(listener);
            _ = AcceptAsync(listener, serve);
        }
    }

    public ArmMotion Motion { get; }

    private async Task AcceptAsync(TcpListener listener, Func<NetworkStream, Task> serve)
    {
        try
        {
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync(_stop.Token).ConfigureAwait(false);
                _ = Task.Run(async () =>
                {
                    using (client)
                    {
                        try { await serve(client.GetStream()).ConfigureAwait(false); }
                        catch (Exception ex) when (ex is SocketException or IOException or OperationCanceledException or ObjectDisposedException) { }
                    }
                });
            }
        }
        catch (Exception ex) when (ex is SocketException or OperationCanceledException or ObjectDisposedException) { }
    }

    private async Task ServeStatusAsync(NetworkStream stream)
    {
        const int EmergencyStopOffset = 544;
        const int MotionDoneOffset = 545;
        int dataLength = FairinoFeedbackData.MinDataLength;
        var packet = new byte[FairinoFeedbackData.HeaderSize + dataLength + 2];
        byte counter = 0;
        while (!_stop.IsCancellationRequested)
        {
            Array.Clear(packet);
            BinaryPrimitives.WriteUInt16LittleEndian(packet, FairinoFeedbackData.FrameHead);
            packet[2] = counter++;
            BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(3), (ushort)dataLength);
            Span<byte> data = packet.AsSpan(FairinoFeedbackData.HeaderSize, dataLength);
            bool moving = Motion.Moving;
            data[0] = 1; // program state: stopped (no program runs)
            data[1] = (byte)(moving ? 2 : 1); // robot state: running / stopped
            data[10] = (byte)_robotMode;
            double[] joints = Motion.Joints;
            for (int i = 0; i < 6; i++)
                BinaryPrimitives.WriteDoubleLittleEndian(data.Slice(11 + i * 8), joints[i]);
            // The emergency-stop flag is written as 0 in every packet, so this arm never reports
            // an emergency stop; a real FR5 controller sets it while its emergency stop is
            // engaged.
            data[EmergencyStopOffset] = 0;
            BinaryPrimitives.WriteInt32LittleEndian(data.Slice(MotionDoneOffset), moving ? 0 : 1);
            ushort sum = 0;
            foreach (byte b in packet.AsSpan(0, FairinoFeedbackData.HeaderSize + dataLength))
                sum += b;
            BinaryPrimitives.WriteUInt16LittleEndian(packet.AsSpan(FairinoFeedbackData.HeaderSize + dataLength), sum);
            await stream.WriteAsync(packet, _stop.Token).ConfigureAwait(false);
            await Task.Delay(8, _stop.Token).ConfigureAwait(false);
        }
    }

    private async Task ServeCommandsAsync(NetworkStream stream)
    {
        var buffer = new byte[4096];
        var pending = new StringBuilder();
        while (true)
        {
            int read = await stream.ReadAsync(buffer, _stop.Token).ConfigureAwait(false);
            if (read == 0)
                return;
            pending.Append(Encoding.UTF8.GetString(buffer, 0, read));
            while (TakeFrame(pending) is { } frame)
            {
                string[] parts = frame.Split(Separator);
                if (parts.Length < 6)
                    continue;
                string counter = parts[1], commandId = parts[2];
                string data = string.Join(Separator, parts, 4, parts.Length - 5);
                string? reply = Execute(data);
                if (reply is null)
                    continue;
                string text = FrameStart + Separator + counter + Separator + commandId + Separator
                    + Encoding.UTF8.GetByteCount(reply).ToString(CultureInfo.InvariantCulture) + Separator + reply + Separator + FrameEnd;
                await stream.WriteAsync(Encoding.UTF8.GetBytes(text), _stop.Token).ConfigureAwait(false);
            }
        }
    }

    private static string? TakeFrame(StringBuilder pending)
    {
        string text = pending.ToString();
        int start = text.IndexOf(FrameStart, StringComparison.Ordinal);
        int end = start < 0 ? -1 : text.IndexOf(FrameEnd, start + FrameStart.Length, StringComparison.Ordinal);
        if (end < 0)
            return null;
        pending.Remove(0, end + FrameEnd.Length);
        return text.Substring(start, end + FrameEnd.Length - start);
    }

    /// <summary>The answer to one command; null where none is sent (ServoJ while replies are off).</summary>
    private string? Execute(string data)
    {
        int open = data.IndexOf('(');
        string name = open < 0 ? data : data[..open];
        double[] args = open < 0
            ? []
            : data[(open + 1)..data.LastIndexOf(')')].Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(a => double.TryParse(a.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : double.NaN)
                .ToArray();
        switch (name)
        {
            // This answer is a fixed text, not a firmware version; a real FR5 controller answers
            // with its own software version.
            case "GetSoftwareVersion":
                return "RobotArm stand-in FR5";
            case "Mode" when args.Length == 1 && args[0] is 0 or 1:
                _robotMode = (int)args[0];
                return Done;
            case "RobotEnable" when args.Length == 1 && args[0] is 0 or 1:
                _enabled = args[0] == 1;
                return Done;
            case "SetSpeed" when args.Length == 1 && args[0] is >= 1 and <= 100:
                return Done;
            case "ResetAllError":
                return Done;
            case "STOP":
                Motion.Stop();
                return Done;
            case "SetServoJRpyEnable" when args.Length == 1:
                _servoReplies = args[0] == 1;
                return Done;
            case "GetForwardKin" when args.Length >= 6:
                var pose = Fr5Kinematics.Forward(args);
                double[] rpy = CartesianPose.RpyDegreesFromRotation(pose.Rotation);
                return string.Join(",", pose.PositionMm.Concat(rpy).Select(v => v.ToString("0.######", CultureInfo.InvariantCulture)));
            case "MoveJ" when args.Length >= 6:
                return Move(args[..6], Motion.Enqueue) ? Done : Refused;
            case "ServoJ" when args.Length >= 6:
                bool servoed = Move(args[..6], Motion.Servo);
                return _servoReplies ? (servoed ? Done : Refused) : null;
            default:
                return Refused;
        }
    }

    /// <summary>Motion needs the arm enabled in automatic mode and a pose within the FR5 joint limits.</summary>
    private bool Move(double[] joints, Action<double[]> move)
    {
        if (!_enabled || _robotMode != 0 || joints.Any(double.IsNaN) || Motion.JointOutOfLimits(joints) >= 0)
            return false;
        move(joints);
        return true;
    }

    public void Dispose()
    {
        _stop.Cancel();
        foreach (var listener in _listeners)
            listener.Stop();
    }
}
