namespace GalriVio.Client.InAppLibrary.UI.MAUI.Interfaces;

/// <summary>
/// Platform-aware tam ekran (immersive) yonetimi.
/// </summary>
public interface IFullScreenService
{
    /// <summary>Status bar ve nav bar su anda gizli mi?</summary>
    bool IsFullScreen { get; }

    /// <summary>Immersive mode aktif mi (sistem bar'lar Hide edilmis)?</summary>
    bool AreSystemBarsHidden { get; }

    /// <summary>
    /// Baslangicta tam ekran durumunu okur.
    /// </summary>
    Task InitializeAsync();

    /// <summary>
    /// Tam ekran moduna gir.
    /// </summary>
    Task EnterFullScreenAsync(int applyDelayMs = 0);

    /// <summary>
    /// Tam ekran modundan cik.
    /// </summary>
    Task ExitFullScreenAsync();

    /// <summary>
    /// Layout'u zorla yeniden isler.
    /// </summary>
    Task ForceRefreshLayoutAsync();
}
