// Stand-in for a Dobot Nova 5 controller (TCP/IP protocol V3), part of the robot arm stand-in (stubs/RobotArm).
// Port 29999 (dashboard) and 30003 (motion) take text commands "Name(arg,...)" and answer
// "ErrorID,{},Name(arg,...);" (ErrorID 0: done); port 30004 streams a 1440-byte feedback packet every 8 ms
// (robot mode, joint angles, flange pose, robot type). The arm is disabled (mode 4) until EnableRobot(), enabled
// and idle (mode 5) after it, running (mode 7) while moves are queued. JointMovJ queues a move, Sync() answers
// once the queue is done, ResetRobot() stops. A joint outside the Nova 5 limits is refused with -4000n (the n-th
// parameter out of range). RunScript(project) runs a script project stored on the arm: the booth's four projects,
// under the names the driver runs its built-in movements by, each the glambot's factory joint sequence for that
// movement (GlambotDefaultSequences), queued as one move per point; any other project is not on this arm (-1).
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;
using GalriVio.Client.RoboticsLibrary.DobotLibrary.Services;
using GalriVio.Client.RoboticsLibrary.Models;

namespace RobotArm;

public sealed class DobotArm : IDisposable
{
    public const int DashboardPort = 29999;
    public const int MotionPort = 30003;
    public const int FeedbackPort = 30004;

    private const int PacketSize = 1440;
    private const int NovaFiveRobotType = 103;

    /// <summary>The script projects stored on the arm, by name, and the movement each one runs.</summary>
    private static readonly Dictionary<string, MovementType> Projects = new()
    {
        ["Portrait"] = MovementType.HalfCircle,
        ["PortraitTers"] = MovementType.ZigZag,
        ["Landscape"] = MovementType.HalfCircleReverse,
        ["LandscapeTers"] = MovementType.ZoomIn,
    };

    private readonly List<TcpListener> _listeners = new();
    private readonly CancellationTokenSource _stop = new();
    private volatile bool _powered;
    private volatile bool _enabled;

    public DobotArm(IPAddress address)
    {
        Motion = new ArmMotion(Nova5Kinematics.JointLimitsDeg, new double[6]);
        foreach (var (port, serve) in new (int, Func<Socket, Task>)[] { (DashboardPort, ServeCommandsAsync), (MotionPort, ServeCommandsAsync), (FeedbackPort, ServeFeedbackAsync) })
        {
            var listener = new TcpListener(address, port);
            listener.Start();
            _listeners.Add(listener);
            _ = AcceptAsync(listener, serve);
        }
    }

    public ArmMotion Motion { get; }

    private long RobotMode => !_enabled ? 4 : Motion.Moving ? 7 : 5;

    private async Task AcceptAsync(TcpListener listener, Func<Socket, Task> serve)
    {
        try
        {
            while (true)
            {
                Socket socket = await listener.AcceptSocketAsync(_stop.Token).ConfigureAwait(false);
                _ = Task.Run(async () =>
                {
                    using (socket)
                    {
                        try { await serve(socket).ConfigureAwait(false); }
                        catch (Exception ex) when (ex is SocketException or IOException or OperationCanceledException or ObjectDisposedException) { }
                    }
                });
            }
        }
        catch (Exception ex) when (ex is SocketException or OperationCanceledException or ObjectDisposedException) { }
    }

    private async Task ServeFeedbackAsync(Socket socket)
    {
        var packet = new byte[PacketSize];
        while (!_stop.IsCancellationRequested)
        {
            Array.Clear(packet);
            BinaryPrimitives.WriteUInt16LittleEndian(packet, PacketSize);
            BinaryPrimitives.WriteInt64LittleEndian(packet.AsSpan(24), RobotMode);
            double[] joints = Motion.Joints;
            var tool = Nova5Kinematics.Forward(joints);
            // Tool and user frame 0: the pose reported is the flange's, the tool offset taken back off.
            double[] z = tool.ZAxis;
            double[] rpy = GalriVio.Client.RoboticsLibrary.Abstractions.Models.CartesianPose.RpyDegreesFromRotation(tool.Rotation);
            double[] flange =
            [
                tool.PositionMm[0] - z[0] * Nova5Kinematics.ToolOffsetMm,
                tool.PositionMm[1] - z[1] * Nova5Kinematics.ToolOffsetMm,
                tool.PositionMm[2] - z[2] * Nova5Kinematics.ToolOffsetMm,
                rpy[0], rpy[1], rpy[2],
            ];
            for (int i = 0; i < 6; i++)
            {
                BinaryPrimitives.WriteDoubleLittleEndian(packet.AsSpan(432 + i * 8), joints[i]);
                BinaryPrimitives.WriteDoubleLittleEndian(packet.AsSpan(624 + i * 8), flange[i]);
            }
            packet[1031] = NovaFiveRobotType;
            await socket.SendAsync(packet, _stop.Token).ConfigureAwait(false);
            await Task.Delay(8, _stop.Token).ConfigureAwait(false);
        }
    }

    private async Task ServeCommandsAsync(Socket socket)
    {
        var buffer = new byte[4096];
        var pending = new StringBuilder();
        while (true)
        {
            int read = await socket.ReceiveAsync(buffer, _stop.Token).ConfigureAwait(false);
            if (read == 0)
                return;
            pending.Append(Encoding.ASCII.GetString(buffer, 0, read));
            while (TakeCommand(pending) is { } command)
            {
                string reply = await ExecuteAsync(command).ConfigureAwait(false);
                await socket.SendAsync(Encoding.ASCII.GetBytes(reply), _stop.Token).ConfigureAwait(false);
            }
        }
    }

    /// <summary>The first whole "Name(...)" in the buffer, taken out of it; null while it is incomplete.</summary>
    private static string? TakeCommand(StringBuilder pending)
    {
        string text = pending.ToString();
        int open = text.IndexOf('(');
        int close = open < 0 ? -1 : text.IndexOf(')', open);
        if (close < 0)
            return null;
        pending.Remove(0, close + 1);
        return text[..(close + 1)].Trim();
    }

    private async Task<string> ExecuteAsync(string command)
    {
        int open = command.IndexOf('(');
        string name = command[..open];
        string[] args = command[(open + 1)..^1].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        int error = name switch
        {
            "PowerOn" => Set(() => _powered = true),
            "EnableRobot" => _powered ? Set(() => _enabled = true) : -1,
            "ClearError" => 0,
            "ResetRobot" => Set(Motion.Stop),
            "SpeedFactor" => Ratio(args, 1),
            "CP" => Ratio(args, 0),
            "AccJ" => Ratio(args, 1),
            "JointMovJ" => Joints(args, 6, Motion.Enqueue),
            "ServoJ" => Joints(args, 6, Motion.Servo),
            "Sync" => 0,
            "RunScript" => RunScript(args),
            _ => -10000,
        };
        if (name == "Sync")
            await Motion.WhenIdleAsync(_stop.Token).ConfigureAwait(false);
        return $"{error},{{}},{command};";
    }

    private static int Set(Action action)
    {
        action();
        return 0;
    }

    private static int Ratio(string[] args, int min)
    {
        if (args.Length != 1)
            return -20000;
        if (!int.TryParse(args[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int ratio))
            return -30001;
        return ratio < min || ratio > 100 ? -40001 : 0;
    }

    /// <summary>Queues the stored project's points; the arm must be enabled and the project stored.</summary>
    private int RunScript(string[] args)
    {
        if (!_enabled || args.Length != 1 || !Projects.TryGetValue(args[0], out MovementType movement))
            return -1;
        var points = GlambotDefaultSequences.For(movement).Waypoints.Select(w => w.Joints!).ToList();
        if (points.Any(p => Motion.JointOutOfLimits(p) >= 0))
            return -1;
        points.ForEach(Motion.Enqueue);
        return 0;
    }

    /// <summary>Six joint angles and optional "Key=value" options; the pose is checked against the limits.</summary>
    private int Joints(string[] args, int count, Action<double[]> move)
    {
        if (!_enabled)
            return -1;
        if (args.Length < count)
            return -20000;
        var joints = new double[count];
        for (int i = 0; i < count; i++)
        {
            if (!double.TryParse(args[i], NumberStyles.Float, CultureInfo.InvariantCulture, out joints[i]))
                return -30001 - i;
        }
        int outside = Motion.JointOutOfLimits(joints);
        if (outside >= 0)
            return -40001 - outside;
        move(joints);
        return 0;
    }

    public void Dispose()
    {
        _stop.Cancel();
        foreach (var listener in _listeners)
            listener.Stop();
    }
}
