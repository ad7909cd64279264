namespace GalriVio.Client.AppInformationLibrary.Models;

/// <summary>Wedge gözcüsü yapılandırması. Varsayılan değerler mevcut release davranışını korur.</summary>
public sealed class AppWedgeWatchdogOptions
{
    /// <summary>Yeniden başlatmadan önce kesintisiz takılı kalma eşiği (varsayılan 20 sn).</summary>
    public int RestartAfterStalledMs { get; init; } = 20000;

    /// <summary>
    /// En az iki yeniden başlatma arası süre — bu pencere içinde yeni bir wedge olursa yeniden başlatma YAPILMAZ
    /// (donma döngüsüne karşı sigorta).
    /// </summary>
    public TimeSpan MinRestartInterval { get; init; } = TimeSpan.FromMinutes(3);

    /// <summary>
    /// Kendini öldürmeden önce çalıştırılır.
    /// Hata verirse yeniden başlatma YİNE de devam eder.
    /// </summary>
    public Action? OnBeforeRestart { get; init; }

    /// <summary>Yeniden başlatıcı, eski süreç ölsün diye bu kadar saniye bekler (mutex).</summary>
    public int MutexReleaseDelaySeconds { get; init; } = 5;

    /// <summary>
    /// Geçmiş kaydı (wedge-restart.history.log) ve işaret dosyası geçici dizin altında bu klasörde tutulur.
    /// </summary>
    public string DiagnosticsFolderName { get; init; } = "GalriVio";
}
