using System.Net.Sockets;
using GalriVio.Client.RoboticsLibrary.DobotLibrary.Models;

namespace GalriVio.Client.RoboticsLibrary.DobotLibrary.Services.Tcp;

/// <summary>
/// 30004 geri besleme portu: kontrolcü yaklaşık 8 ms'de bir 1440 baytlık paket yollar. Arka plan
/// döngüsü paketleri okur, son paketi <see cref="feedbackData"/> olarak tutar; okuma hatasında
/// ağ hatası yayınlanır.
/// </summary>
internal sealed class Feedback : DobotClient
{
    /// <summary>Tek bir paketten alınan eklem açıları ve alındığı an.</summary>
    internal sealed class JointSnapshot
    {
        internal JointSnapshot(double[] joints, DateTime sampledAtUtc)
        {
            Joints = joints;
            SampledAtUtc = sampledAtUtc;
        }

        internal double[] Joints { get; }
        internal DateTime SampledAtUtc { get; }
    }

    private CancellationTokenSource? _readCts;
    private volatile FeedbackData _feedbackData = new();
    private volatile JointSnapshot? _snapshot;
    private volatile bool _dataHasRead;

    /// <summary>Son çözülen paket; ilk paketten önce boş bir örnek.</summary>
    internal FeedbackData feedbackData => _feedbackData;

    /// <summary>Bu bağlantıda en az bir paket okundu.</summary>
    internal bool DataHasRead => _dataHasRead;

    /// <summary>Son paketin eklem açıları; henüz paket yoksa null.</summary>
    internal JointSnapshot? CurrentJointSnapshot => _snapshot;

    protected override void OnConnected(Socket socket)
    {
        _dataHasRead = false;
        _snapshot = null;
        _feedbackData = new FeedbackData();
        var cts = new CancellationTokenSource();
        _readCts = cts;
        _ = Task.Run(() => ReadLoop(socket, cts.Token));
    }

    internal override void Disconnect()
    {
        _readCts?.Cancel();
        _readCts = null;
        base.Disconnect();
    }

    private void ReadLoop(Socket socket, CancellationToken token)
    {
        var packet = new byte[FeedbackData.PacketSize];
        try
        {
            socket.ReceiveTimeout = 2000;
            int total = 0;
            while (!token.IsCancellationRequested)
            {
                while (total < packet.Length)
                {
                    int read = socket.Receive(packet, total, packet.Length - total, SocketFlags.None);
                    if (read == 0)
                    {
                        throw new SocketException((int)SocketError.ConnectionReset);
                    }
                    total += read;
                }
                total = 0;

                // The first two bytes hold the packet length. A mismatch means the stream is out of
                // step: the bytes from the next length marker on are kept as the start of the next
                // packet, and the rest is dropped.
                if ((packet[0] | (packet[1] << 8)) != FeedbackData.PacketSize)
                {
                    for (int k = 1; k < packet.Length - 1; k++)
                    {
                        if ((packet[k] | (packet[k + 1] << 8)) == FeedbackData.PacketSize)
                        {
                            Buffer.BlockCopy(packet, k, packet, 0, packet.Length - k);
                            total = packet.Length - k;
                            break;
                        }
                    }
                    continue;
                }

                FeedbackData data = FeedbackData.Parse(packet);
                _feedbackData = data;
                if (data.QActual is { Length: >= 6 })
                {
                    _snapshot = new JointSnapshot((double[])data.QActual.Clone(), DateTime.UtcNow);
                }
                _dataHasRead = true;
            }
        }
        catch (SocketException ex) when (!token.IsCancellationRequested)
        {
            RaiseNetworkError(ex.SocketErrorCode);
        }
        catch (Exception)
        {
            // Closed by Disconnect.
        }
    }
}
