using System.Globalization;

namespace GalriVio.Client.RoboticsLibrary.DobotLibrary.Services.Tcp;

/// <summary>
/// 29999 pano (dashboard) portu: güç, etkinleştirme, hata temizleme, durdurma ve genel hız.
/// Her metot kontrolcünün ham cevabını döner.
/// </summary>
internal sealed class Dashboard : DobotClient
{
    /// <summary>Güç açma kontrolcüde birkaç saniye sürer.</summary>
    private const int PowerOnReplyTimeoutMs = 15000;

    internal string PowerOn() => SendRecvMsg("PowerOn()", PowerOnReplyTimeoutMs);

    internal string EnableRobot() => SendRecvMsg("EnableRobot()");

    internal string ClearError() => SendRecvMsg("ClearError()");

    /// <summary>Hareket kuyruğunu boşaltıp robotu durdurur.</summary>
    internal string ResetRobot() => SendRecvMsg("ResetRobot()");

    /// <summary>Genel hız oranı (%).</summary>
    internal string SpeedFactor(int ratio) => SendRecvMsg("SpeedFactor(" + ratio.ToString(CultureInfo.InvariantCulture) + ")");
}
