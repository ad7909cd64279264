namespace GalriVio.Client.CaptureLibrary.GoProLibrary.Models;

/// <summary>
/// GoPro bağlantı durumu
/// </summary>
public enum GoProConnectionState
{
    /// <summary>Bağlı değil</summary>
    Disconnected,

    /// <summary>GoPro taranıyor (BLE scan)</summary>
    Scanning,

    /// <summary>GoPro bulundu, henüz bağlanmadı</summary>
    ScanComplete,

    /// <summary>BLE bağlantı testi yapılıyor (pair + service discovery)</summary>
    TestingConnection,

    /// <summary>BLE bağlantısı kuruluyor</summary>
    ConnectingBle,

    /// <summary>BLE üzerinden WiFi SSID/password okunuyor</summary>
    ReadingCredentials,

    /// <summary>BLE üzerinden GoPro WiFi AP açılıyor</summary>
    EnablingWifiAp,

    /// <summary>WiFi'ye bağlanılıyor</summary>
    ConnectingWifi,

    /// <summary>Tam hazır: BLE + WiFi bağlı</summary>
    Connected,

    /// <summary>BLE bağlı ama WiFi bağlantı problemi var</summary>
    WifiLost,

    /// <summary>Hata oluştu</summary>
    Error,

    /// <summary>Mevcut WiFi bağlantısı test ediliyor (GoPro HTTP keep_alive)</summary>
    TestingWifi
}
