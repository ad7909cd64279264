/*
 * Declares every value and action BoothScreenChrome reads: color strings for its :root variables,
 * welcome background and live camera settings, logo, gallery button, guest QR, attention grabber
 * and pause screen state. The chrome calls SetJSRuntime and subscribes to both events in
 * OnInitialized. It re-renders on StateChanged and switches the camera preview out of its loading
 * state on FirstFrameReceived. Camera start, brightness and stop calls are driven by the chrome's
 * first render and its disposal.
 */
using Microsoft.JSInterop;

namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Interfaces;

/// <summary>
/// BoothScreenChrome'un beslendiği kaynak sözleşmesi. Tablet ve mobile
/// source implementasyonları aynı alanları aynı isimlerle taşır.
/// </summary>
public interface IBoothChromeSource
{
    event Action StateChanged;
    event Action FirstFrameReceived;
    void SetJSRuntime(IJSRuntime js);

    // Renkler (CSS değişkenleri üzerinden)
    string BackgroundColorStyle { get; }
    string BackgroundColor { get; }
    string PrimaryColor { get; }
    string SecondaryColor { get; }
    string ButtonTextColor { get; }
    string PrimaryColorRgb { get; }
    string ButtonBgColorRgb { get; }
    string ButtonBgColor { get; }
    string AccentGradientCss { get; }
    string CtaGradientCss { get; }
    string ButtonBgCss { get; }
    string CountdownColor { get; }

    // Welcome katmanı
    bool HasBackgroundMedia { get; }
    bool IsBackgroundVideo { get; }
    string BackgroundMediaSrc { get; }
    double WelcomeBgOpacity { get; }
    bool IsLiveCameraVisible { get; }
    double LivePreviewOpacity { get; }
    bool UseMjpegStream { get; }
    string MjpegStreamUrl { get; }
    /// <summary>
    /// The chrome places this text at the start of the preview's inline style and appends z-index,
    /// overflow and opacity, so it should end with a complete declaration.
    /// </summary>
    string GetCameraStyle();
    Task StartCameraPreviewAsync();
    void StopCameraPreview();
    Task ApplySavedBrightnessAsync();

    /// <summary>
    /// The chrome hides the logo for negative values and passes non-negative ones to
    /// ScreenLayoutHelper; the other Pos members are treated the same way.
    /// </summary>
    int LogoPos { get; }
    string LogoMediaSrc { get; }
    string LogoSizePx { get; }

    bool IsGalleryButtonVisible { get; }
    int GalleryPos { get; }
    string GalSize { get; }
    string GalButtonSize { get; }
    bool GalShowLabels { get; }
    string GalleryText { get; }
    string GalleryMainThumbnailSrc { get; }
    string GalleryBackThumbnailSrc { get; }
    void NavigateToGallery();

    bool IsGuestQRVisible { get; }
    string QrInstructionText { get; }

    bool IsAttentionGrabberVisible { get; }
    bool IsAttentionGrabberVideo { get; }
    string AttentionGrabberMediaSrc { get; }
    /// <summary>
    /// The chrome passes "tap" when the overlay is clicked and "video_ended" when the video
    /// finishes.
    /// </summary>
    void DismissAttentionGrabber(string dismissReason);

    bool IsPaused { get; }
    bool IsPauseScreenEnabled { get; }
    bool HasPauseBackground { get; }
    bool IsPauseBackgroundVideo { get; }
    string PauseBackgroundMediaSrc { get; }
    double PauseBgOpacity { get; }
    int PauseLogoPos { get; }
    string PauseLogoSizePx { get; }
    int PauseContentPos { get; }
    string PauseContentTextAlign { get; }
    string PauseTitle { get; }
    string PauseText { get; }
}
