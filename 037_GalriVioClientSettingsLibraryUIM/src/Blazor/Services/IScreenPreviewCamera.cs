using Microsoft.JSInterop;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

/// <summary>Ekran önizlemesi için kamera.</summary>
public interface IScreenPreviewCamera
{
    int RotationDegrees { get; }
    bool IsPortrait { get; }
    bool UseCanvasPreview { get; }
    bool UseMjpegStream { get; }
    string MjpegStreamUrl { get; }

    /// <summary>İlk kare alındığında.</summary>
    event Action FirstFrameReceived;

    /// <summary>Kamera değiştiğinde.</summary>
    event EventHandler CameraChanged;

    /// <summary>JS çalışma zamanını bağlar.</summary>
    void AttachJs(IJSRuntime js);

    /// <summary>Kamerayı başlatır.</summary>
    Task StartAsync(CancellationToken ct = default);

    /// <summary>
    /// A holder that does not own the camera calls ReleaseSubscription instead.
    /// </summary>
    void Stop();

    /// <summary>Yalnız aboneliği bırak; kamera sahibi kapatır.</summary>
    void ReleaseSubscription();

    /// <summary>
    /// The brightness getters and setters have default bodies, so implementations without
    /// brightness control can omit them. A null reading means unknown.
    /// </summary>
    Task ApplySavedBrightnessAsync();

    /// <summary>Varsayılan: parlaklık okunamaz.</summary>
    int? GetCameraBrightness() => null;

    /// <summary>Varsayılan: parlaklık ayarlanamaz.</summary>
    bool SetCameraBrightness(int value) => false;
}
