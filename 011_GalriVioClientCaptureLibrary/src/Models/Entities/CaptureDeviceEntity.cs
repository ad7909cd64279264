/*
 * Persisted per-device capture settings: rotation, mirroring, brightness, settings snapshots,
 * digital zoom and requested resolution. Zoom and resolution are stored as flat scalar fields and
 * converted to and from their value types by paired To/Set methods. GetDtoModel and
 * UpdateParameters exchange a subset of these fields with CaptureDeviceDtoModel for cloud sync.
 */
using GalriVio.CaptureLibrary.Core.Enums;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Helpers;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.CaptureLibrary.Core.Models.Dto;

namespace GalriVio.Client.CaptureLibrary.Models.Entities;

public class CaptureDeviceEntity : CloudSyncableObject
{
    public string UniqueId { get; set; }
    public CameraRotation Rotation { get; set; }
    public bool RotationSetManually { get; set; } = false;
    public PreviewMirrorMode PreviewMirror { get; set; }
    public int PreviewBrightness { get; set; }
    public bool IsResultMirror { get; set; } = false;
    public DateTime LastUsedAtUtc { get; set; }
    public string SettingsSnapshotJson { get; set; } = "[]"; // Последний набор устройства
    public string LastUsedSettingsJson { get; set; } = "[]"; // Последний активный набор устройства
    /// <summary>
    /// Цифровой зум: актуальный уровень [1.0 ... 3.0]; 1.0 — нет зума вообще.
    /// </summary>
    public double DigitalZoomLevel { get; set; } = DigitalZoom.MinZoom;
    /// <summary>
    /// Цифровой зум: нормированный центр зума (X, Y ∈ [0, 1]).
    /// </summary>
    public double DigitalZoomCenterX { get; set; } = 0.5;
    public double DigitalZoomCenterY { get; set; } = 0.5;
    /// <summary>
    /// Цифровой зум: аспект (W/H) поверхности превью, в которой центр задан.
    /// 0 = приводить не надо.
    /// </summary>
    public double DigitalZoomPreviewAspect { get; set; }
    /// <summary>
    /// Rebuilds the zoom from the stored fields and normalizes it again on read, so values written
    /// directly to the properties still pass through DigitalZoomMath.Normalize.
    /// </summary>
    public DigitalZoom ToDigitalZoom() =>
        DigitalZoomMath.Normalize(
            new DigitalZoom(
                DigitalZoomLevel,
                DigitalZoomCenterX,
                DigitalZoomCenterY,
                DigitalZoomPreviewAspect));
    /// <summary>
    /// Normalizes before storing, so all four fields are written from one normalized value rather
    /// than from the caller's raw input.
    /// </summary>
    public void SetDigitalZoom(DigitalZoom zoom)
    {
        var normalized = DigitalZoomMath.Normalize(zoom);
        DigitalZoomLevel = normalized.Zoom;
        DigitalZoomCenterX = normalized.CenterX;
        DigitalZoomCenterY = normalized.CenterY;
        DigitalZoomPreviewAspect = normalized.PreviewAspect;
    }
    /// <summary>
    /// Запрошенное разрешение съёмки.
    /// (0, 0) — авто-разрешение.
    /// </summary>
    public int CaptureResolutionWidth { get; set; }
    public int CaptureResolutionHeight { get; set; }
    /// <summary>
    /// Требуемое качество превью.
    /// </summary>
    public LiveViewQuality LiveViewQuality { get; set; }
    /// <summary>
    /// A stored (0, 0) pair marks auto; when the rebuilt resolution reports IsAuto,
    /// CaptureResolution.Auto is returned in its place.
    /// </summary>
    public CaptureResolution ToCaptureResolution()
    {
        var resolution = new CaptureResolution(
            CaptureResolutionWidth,
            CaptureResolutionHeight);

        return resolution.IsAuto
            ? CaptureResolution.Auto
            : resolution;
    }
    /// <summary>
    /// Auto is flattened to 0 × 0 so that ToCaptureResolution recognizes it; any other resolution
    /// keeps its width and height.
    /// </summary>
    public void SetCaptureResolution(CaptureResolution resolution)
    {
        CaptureResolutionWidth = resolution.IsAuto ? 0 : resolution.Width;
        CaptureResolutionHeight = resolution.IsAuto ? 0 : resolution.Height;
    }
    public CaptureDeviceInfo CapturedDeviceInfo { get; set; }
    /// <summary>
    /// Zoom, resolution, LiveViewQuality, the LastUsed fields and RotationSetManually are not sent.
    /// A null snapshot is sent as "[]".
    /// </summary>
    public CaptureDeviceDtoModel GetDtoModel() => new CaptureDeviceDtoModel
    {
        CloudId = CloudId,
        UniqueId = UniqueId,
        Rotation = Rotation,
        PreviewMirror = PreviewMirror,
        PreviewBrightness = PreviewBrightness,
        IsResultMirror = IsResultMirror,
        SettingsSnapshotJson = SettingsSnapshotJson ?? "[]",
        CapturedDeviceInfo = CapturedDeviceInfo,
    };
    /// <summary>
    /// Applies the DTO fields but leaves CloudId and the fields GetDtoModel doesn't send unchanged;
    /// a null snapshot becomes "[]", matching the property's default.
    /// </summary>
    public void UpdateParameters(CaptureDeviceDtoModel dto)
    {
        UniqueId = dto.UniqueId;
        Rotation = dto.Rotation;
        PreviewMirror = dto.PreviewMirror;
        PreviewBrightness = dto.PreviewBrightness;
        IsResultMirror = dto.IsResultMirror;
        SettingsSnapshotJson = dto.SettingsSnapshotJson ?? "[]";
        CapturedDeviceInfo = dto.CapturedDeviceInfo;
    }
}
