// Stand-in for the KUKA LBR iiwa 14 robot application, part of the robot arm stand-in (stubs/RobotArm). It listens
// for UDP datagrams on port 30000: "1" to "4" start the robot program's movements (half circle, zig-zag, circle,
// zoom-in), "5" starts and "0" ends the idle loop. Each known command is acknowledged with one datagram back to
// its sender; the protocol has no joint feedback, so nothing else is reported. An unknown command gets no
// acknowledgement.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace RobotArm;

public sealed class KukaArm : IDisposable
{
    public const int Port = 30000;

    private static readonly string[] Known = ["0", "1", "2", "3", "4", "5"];

    private readonly UdpClient _udp;
    private readonly CancellationTokenSource _stop = new();
    private readonly List<string> _commands = new();

    public KukaArm(IPAddress address)
    {
        _udp = new UdpClient(new IPEndPoint(address, Port));
        _ = ServeAsync();
    }

    /// <summary>The acknowledged commands, in the order they came.</summary>
    public IReadOnlyList<string> Commands
    {
        get { lock (_commands) return _commands.ToList(); }
    }

    private async Task ServeAsync()
    {
        try
        {
            while (true)
            {
                UdpReceiveResult received;
                try
                {
                    received = await _udp.ReceiveAsync(_stop.Token).ConfigureAwait(false);
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.ConnectionReset)
                {
                    continue; // Windows reports an earlier reply's unreachable sender here
                }
                string command = Encoding.ASCII.GetString(received.Buffer).Trim();
                if (!Known.Contains(command))
                    continue;
                lock (_commands)
                    _commands.Add(command);
                await _udp.SendAsync(Encoding.ASCII.GetBytes("ACK " + command), received.RemoteEndPoint, _stop.Token).ConfigureAwait(false);
            }
        }
        catch (Exception ex) when (ex is SocketException or OperationCanceledException or ObjectDisposedException) { }
    }

    public void Dispose()
    {
        _stop.Cancel();
        _udp.Dispose();
    }
}
