namespace GalriVio.Client.RoboticsLibrary.Abstractions.Interfaces;

/// <summary>
/// Bir robot sürücüsünün ayrıntılı bağlantı durumu.
/// </summary>
public enum RobotConnectionState
{
    /// <summary>Bağlantı döngüsü çalışmıyor.</summary>
    Disconnected,
    /// <summary>Yerel ağda robot aranıyor.</summary>
    Searching,
    /// <summary>Robot adresi yanıt vermiyor; yeniden denenecek.</summary>
    Waiting,
    /// <summary>Soketler açılıyor.</summary>
    Connecting,
    /// <summary>Soketler açık.</summary>
    Connected,
    /// <summary>Robot komut almaya hazır.</summary>
    Ready,
    /// <summary>Kurulmuş bağlantı koptu; yeniden bağlanılıyor.</summary>
    Reconnecting,
    /// <summary>Bağlantı kurulurken robot bir adımı reddetti.</summary>
    Faulted,
    /// <summary>Hata durumu.</summary>
    Error,
    /// <summary>Sürücü kapatıldı.</summary>
    Disabled,
}
