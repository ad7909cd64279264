using System.Diagnostics;

namespace GalriVio.Client.AppInformationLibrary.Services;

/// <summary>
/// Merkezi uygulama loglama. Tüm log çağrıları yalnızca DEBUG veya DEVICELOG build'lerinde
/// derlenir; release'te tamamen atılır.
/// </summary>
public static class AppLog
{
    /// <summary>Uzun/ayrıntılı log — DEBUG veya DEVICELOG sembolleri varsa derlenir.</summary>
    [Conditional("DEBUG"), Conditional("DEVICELOG")]
    public static void Info(string message) => Trace.WriteLine(message);

    /// <summary>Önemli uyarı — DEBUG veya DEVICELOG sembolleri varsa derlenir.</summary>
    [Conditional("DEBUG"), Conditional("DEVICELOG")]
    public static void Warn(string message) => Trace.WriteLine("[WARN] " + message);

    /// <summary>Hata — DEBUG veya DEVICELOG sembolleri varsa derlenir.</summary>
    [Conditional("DEBUG"), Conditional("DEVICELOG")]
    public static void Error(string message) => Trace.WriteLine("[ERROR] " + message);
}
