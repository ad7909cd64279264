using GalriVio.CaptureLibrary.Core.Enums;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Models;
using GalriVio.CaptureLibrary.Core.Models;

namespace GalriVio.Client.CaptureLibrary.Interfaces;


/// <summary>
/// Tek bir kamera cihazı için API sarmalayıcı.
/// </summary>
public interface ICaptureDevice : IAsyncDisposable
{
    event EventHandler<DeviceChoiceEventArgs> DeviceChoicesChanged;

    CaptureDeviceInfo Id { get; }

    /// <summary>Cihazın desteklediği tüm modlar.</summary>
    IReadOnlyList<CaptureMode> SupportedModes { get; }

    bool SupportsPhoto { get; }
    bool SupportsVideo { get; }

    /// <summary>Önizleme rotasyonu.</summary>
    CameraRotation Rotation { get; }

    /// <summary>Önizleme rotasyonunu ayarlar.</summary>
    void SetRotation(CameraRotation rotation);

    /// <summary>Önizleme aynalama.</summary>
    PreviewMirrorMode PreviewMirror { get; }

    /// <summary>Önizleme parlaklığı.</summary>
    int PreviewBrightness { get; }

    /// <summary>Çekim sonucunda yan çevir var mı.</summary>
    bool IsResultMirror { get; }

    void SetPreviewMirror(PreviewMirrorMode mode);
    void SetPreviewBrightness(int brightness);
    void SetResultMirror(bool isMirror);

    /// <summary>
    /// Cihaz hazır olduğunda tetiklenir.
    /// </summary>
    event EventHandler CameraReady;

    /// <summary>Yeni bir önizleme karesi hazır olduğunda tetiklenir.</summary>
    event EventHandler<PreviewFrame> PreviewFrameReady;

    /// <summary>
    /// Yeni bir önizleme karesi doğrudan bir GPU doku olarak hazır olduğunda tetiklenir.
    /// </summary>
    event EventHandler<GpuPreviewFrame> UIPreviewFrameReady;

    /// <summary>
    /// Önizleme akışının takılma durumu değişince tetiklenir.
    /// </summary>
    event EventHandler<PreviewStallState> PreviewStallChanged;

    /// <summary>Önizleme akışının güncel takılma durumu.</summary>
    PreviewStallState PreviewStall { get; }

    /// <summary>
    /// Cihazı açar.
    /// </summary>
    void Start();

    /// <summary>
    /// Cihazı durdurur.
    /// </summary>
    void Stop();


    /// <summary>
    /// Ön izleme akışını başlatır.
    /// </summary>
    Task StartLiveViewAsync();

    /// <summary>
    /// Ön izleme akışını durdurur.
    /// </summary>
    Task StopLiveViewAsync();

    /// <summary>
    /// Bir fotoğraf çeker. <paramref name="options"/> null
    /// ise cihazın varsayılan davranışı kullanılır.
    /// </summary>
    Task<CaptureResult> TakePhotoAsync(PhotoCaptureOptions? options = null, CancellationToken ct = default);

    /// <summary>
    /// Video kaydı başlatır.
    /// </summary>
    Task StartVideoAsync(VideoCaptureOptions options, CancellationToken ct = default);

    /// <summary>
    /// Açık olan video oturumunu durdurur ve sonucu döndürür.
    /// </summary>
    Task<CaptureResult> StopVideoAsync(CancellationToken ct = default);

    /// <summary>
    /// Video kaydı başlatır, belirtilen süre kadar bekler ve
    /// ardından oturumu durdurup sonucu döndürür.
    /// </summary>
    Task<CaptureResult> RecordVideoAsync(VideoCaptureOptions options, TimeSpan videoTime, CancellationToken ct = default);
    ValueTask DisposeAsync();
    Task SetModeAsync(CaptureMode captureMode, bool force = false);
    Task GetReadyForCaptureAsync();

    #region Digital zoom + çözünürlük

    /// <summary>
    /// Members from here on have default bodies, so a device type overrides only what it supports;
    /// these defaults are reached only through an ICaptureDevice reference.
    /// </summary>
    bool SupportsDigitalZoom => false;

    /// <summary>Mevcut dijital zoom değeri.</summary>
    DigitalZoom DigitalZoom => DigitalZoom.None;
    /// <summary>
    /// The default ignores the request, so DigitalZoom keeps returning None.
    /// </summary>
    void SetDigitalZoom(DigitalZoom zoom) {}

    IReadOnlyList<GalriVio.Client.CaptureLibrary.Models.CaptureResolution> SupportedCaptureResolutions => [];

    GalriVio.Client.CaptureLibrary.Models.CaptureResolution CaptureResolution { get => GalriVio.Client.CaptureLibrary.Models.CaptureResolution.Auto; }

    /// <summary>
    /// Defaults to Auto like CaptureResolution, since the default setter changes nothing.
    /// </summary>
    GalriVio.Client.CaptureLibrary.Models.CaptureResolution ActiveCaptureResolution { get => GalriVio.Client.CaptureLibrary.Models.CaptureResolution.Auto; }

    /// <summary>Son çözünürlük seçimi reddedildi mi?</summary>
    bool CaptureResolutionRejected => false;

    /// <summary>
    /// Defaults to true even though the default resolution list is empty.
    /// </summary>
    bool CaptureResolutionAppliesToVideo => true;

    /// <summary>
    /// The default completes at once without storing anything, so CaptureResolution stays Auto and
    /// CaptureResolutionRejected stays false.
    /// </summary>
    Task SetCaptureResolutionAsync(GalriVio.Client.CaptureLibrary.Models.CaptureResolution resolution) => Task.CompletedTask;

    #endregion

    #region Canlı önizleme kalitesi

    IReadOnlyList<GalriVio.Client.CaptureLibrary.Enums.LiveViewQuality> SupportedLiveViewQualities => [];

    GalriVio.Client.CaptureLibrary.Enums.LiveViewQuality LiveViewQuality => GalriVio.Client.CaptureLibrary.Enums.LiveViewQuality.Normal;

    /// <summary>
    /// The default ignores the quality, so LiveViewQuality stays Normal.
    /// </summary>
    Task SetLiveViewQualityAsync(GalriVio.Client.CaptureLibrary.Enums.LiveViewQuality quality) => Task.CompletedTask;

    #endregion

    #region Çekim çözünürlüğü (fotoğraf-video paritesi)

    /// <summary>
    /// Empty accessors drop every subscription, so handlers attached here never run unless the
    /// device overrides the event.
    /// </summary>
    event EventHandler? CaptureFormatChanged { add { } remove { } }

    /// <summary>
    /// Defaults to 0 rather than a ratio; treat zero as no aspect reported before dividing or
    /// scaling by it.
    /// </summary>
    double LastPreviewAspect => 0;

    double RecordingPreviewAspect => 0;

    event EventHandler? RecordingStarted { add { } remove { } }

    /// <summary>
    /// Stays false by default, matching a RecordingStarted that drops its subscribers.
    /// </summary>
    bool SignalsRecordingStart => false;

    event EventHandler? ShutterReleased { add { } remove { } }

    /// <summary>
    /// Stays false by default, matching a ShutterReleased that drops its subscribers.
    /// </summary>
    bool SignalsShutterRelease => false;

    #endregion

    #region Kamera gövde tetiği (fiziksel fotoğraf/video düğmesi)

    bool SupportsCameraTriggeredCapture => false;

    bool CameraTriggeredCaptureNeedsLiveViewOff => false;

    Task EnsureReadyForCameraTriggeredCaptureAsync(CancellationToken ct = default) => Task.CompletedTask;
    event EventHandler<CameraTriggeredPhoto> CameraTriggeredPhotoReceived { add { } remove { } }
    bool HasPendingCameraTriggeredPhoto => false;

    void DiscardPendingCameraTriggeredPhoto(string reason) {}

    /// <summary>
    /// The default throws NotSupportedException, so check SupportsCameraTriggeredCapture before
    /// awaiting.
    /// </summary>
    Task<CaptureResult> WaitForCameraTriggeredPhotoAsync(CancellationToken ct = default)
        => throw new NotSupportedException("Bu kamera gövde düğmesiyle çekimi bildirmiyor (SupportsCameraTriggeredCapture=false).");

    /// <summary>
    /// Unlike the wait above, the default completes with null instead of throwing.
    /// </summary>
    Task<CaptureResult?> TakeCameraTriggeredPhotoAsync(DateTimeOffset notBefore) => Task.FromResult<CaptureResult?>(null);

    Task SetExposureControlledByPhotographerAsync(bool photographerControls, CancellationToken ct = default) => Task.CompletedTask;

    bool SupportsCameraTriggeredVideo => false;

    bool CameraTriggeredVideoNeedsLiveViewOff => false;

    /// <summary>
    /// The default throws NotSupportedException; check SupportsCameraTriggeredVideo first.
    /// </summary>
    Task<CaptureResult> RecordCameraTriggeredVideoAsync(
        TimeSpan maxDuration, CancellationToken ct = default)
        => throw new NotSupportedException("Bu kamera gövde kayıt düğmesini bildirmiyor (SupportsCameraTriggeredVideo=false).");

    /// <summary>
    /// Declared without a nullable handler type, but its empty accessors still drop every
    /// subscriber.
    /// </summary>
    event EventHandler RecordingStopped { add { } remove { } }

    event EventHandler<bool>? CameraTriggeredVideoDialChanged { add { } remove { } }

    event EventHandler<bool>? CameraTriggeredCaptureDialChanged { add { } remove { } }

    void NotifyDisconnected() {}

    Task NotifyCaptureCountdownStartedAsync(TimeSpan countdown, CancellationToken ct = default) => Task.CompletedTask;

    Task PrepareForPhotoCaptureAsync(TimeSpan untilShutter, CancellationToken ct = default) => Task.CompletedTask;

    Task PrepareForVideoCaptureAsync(TimeSpan untilRecord, CancellationToken ct = default) => Task.CompletedTask;

    void UpdatePhotoCountdownRemaining(TimeSpan remaining) {}

    int PhotoShutterLeadMs => 0;

    Task NotifyCaptureCompletedAsync(CancellationToken ct = default) => Task.CompletedTask;

    #endregion
}
