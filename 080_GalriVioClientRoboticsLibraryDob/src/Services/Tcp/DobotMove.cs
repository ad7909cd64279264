using System.Globalization;
using GalriVio.Client.RoboticsLibrary.DobotLibrary.Models;

namespace GalriVio.Client.RoboticsLibrary.DobotLibrary.Services.Tcp;

/// <summary>
/// 30003 hareket portu: eklem ve kartezyen hareketler, ServoJ akışı, CP/AccJ oranları, script
/// çalıştırma ve kuyruk senkronu. Her metot kontrolcünün ham cevabını döner.
/// </summary>
internal sealed class DobotMove : DobotClient
{
    /// <summary>Sync() kuyruktaki tüm hareketler bitince cevaplanır.</summary>
    private const int SyncReplyTimeoutMs = 120_000;

    internal string JointMovJ(JointPoint point) => SendRecvMsg($"JointMovJ({point})");

    /// <summary>İsteğe bağlı hız ve ivme oranı (%) ile eklem hareketi.</summary>
    internal string JointMovJ(JointPoint point, int? speedJ, int? accJ)
    {
        string args = point.ToString();
        if (speedJ.HasValue)
        {
            args += ",SpeedJ=" + Math.Max(1, Math.Min(100, speedJ.Value)).ToString(CultureInfo.InvariantCulture);
        }
        if (accJ.HasValue)
        {
            args += ",AccJ=" + Math.Max(1, Math.Min(100, accJ.Value)).ToString(CultureInfo.InvariantCulture);
        }
        return SendRecvMsg($"JointMovJ({args})");
    }

    internal string MovJ(DescartesPoint point) => SendRecvMsg($"MovJ({point})");

    internal string MovL(DescartesPoint point) => SendRecvMsg($"MovL({point})");

    internal string ServoJ(JointPoint point) => SendRecvMsg($"ServoJ({point})");

    /// <summary>Sürekli yol (köşe yumuşatma) oranı (%).</summary>
    internal string CP(int ratio) => SendRecvMsg("CP(" + ratio.ToString(CultureInfo.InvariantCulture) + ")");

    /// <summary>Eklem ivme oranı (%).</summary>
    internal string AccJ(int ratio) => SendRecvMsg("AccJ(" + ratio.ToString(CultureInfo.InvariantCulture) + ")");

    /// <summary>Robotta kayıtlı bir script projesini çalıştırır.</summary>
    internal string RunScript(string projectName) => SendRecvMsg($"RunScript({projectName})");

    /// <summary>Kuyruktaki hareketler bitene dek bekler.</summary>
    internal string Sync() => SendRecvMsg("Sync()", SyncReplyTimeoutMs);
}
