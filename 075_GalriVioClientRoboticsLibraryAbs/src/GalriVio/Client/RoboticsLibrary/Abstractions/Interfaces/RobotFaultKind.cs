namespace GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;

/// <summary>
/// Kind of fault a robot driver reports through <see cref="RobotFaultEventArgs"/>.
/// </summary>
public enum RobotFaultKind
{
    /// <summary>Kontrolcü komutu reddetti.</summary>
    CommandRejected,
    /// <summary>Robot TCP/IP kontrol modunda değil.</summary>
    NotTcpMode,
    /// <summary>Kontrolcü alarm/hata durumunda.</summary>
    ControllerAlarm,
    /// <summary>Komut gönderilemedi ya da onaylanmadı.</summary>
    SendFailed,
    /// <summary>Hedef portu dinleyen uygulama yok.</summary>
    NoListener,
}
