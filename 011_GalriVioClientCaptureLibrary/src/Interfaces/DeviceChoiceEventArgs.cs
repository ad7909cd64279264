using GalriVio.CaptureLibrary.Core.Enums;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Models;
using GalriVio.CaptureLibrary.Core.Models;

namespace GalriVio.Client.CaptureLibrary.Interfaces;

public class DeviceChoiceEventArgs : EventArgs
{
    /// <summary>
    /// When not passed, the result is not mirrored and brightness is 0. IsAutomaticRotation is not
    /// set here and stays false unless assigned.
    /// </summary>
    public DeviceChoiceEventArgs(
        CaptureDeviceInfo deviceInfo,
        CameraRotation rotation,
        PreviewMirrorMode previewMirror,
        bool isResultMirror = false,
        int previewBrightness = 0)
    {
        DeviceInfo = deviceInfo;
        Rotation = rotation;
        PreviewMirror = previewMirror;
        IsResultMirror = isResultMirror;
        PreviewBrightness = previewBrightness;
    }
    public CaptureDeviceInfo DeviceInfo { get; set; }
    public CameraRotation Rotation { get; set; }
    public PreviewMirrorMode PreviewMirror { get; set; }
    /// <summary>
    /// Запекать ли зеркальность в результат (видео/фото). Не совпадает с
    /// PreviewMirror: тот управляет только превью на экране.
    /// </summary>
    public bool IsResultMirror { get; set; }
    /// <summary>
    /// Яркость превью.
    /// </summary>
    public int PreviewBrightness { get; set; }
    /// <summary>
    /// Ориентация выбрана автоматически.
    /// </summary>
    public bool IsAutomaticRotation { get; set; }
    /// <summary>
    /// Цифровой зум; null — не задан.
    /// </summary>
    public DigitalZoom? DigitalZoom { get; init; }

    /// <summary>
    /// Явный запрос разрешения съёмки; null/Auto — авто-разрешение.
    /// </summary>
    public CaptureResolution? CaptureResolution { get; init; }
    public LiveViewQuality? LiveViewQuality { get; init; }
}
