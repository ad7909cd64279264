using System.Collections.ObjectModel;
using GalriVio.CaptureLibrary.Core.Enums;
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.Client.CaptureLibrary.Models;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CaptureLibrary.Repositories;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.Interfaces;

namespace GalriVio.Client.CaptureLibrary.Interfaces;

/// <summary>
/// The app's camera service: the cameras of the current event, the selected camera, capture
/// sessions and their results.
/// </summary>
public interface ICaptureService
{
    #region Cameras

    /// <summary>Every camera seen by the last enumeration.</summary>
    List<CaptureDeviceInfo> AllCameraList { get; }

    /// <summary>The open camera; null when none is selected.</summary>
    ICaptureDevice? SelectedCamera { get; }

    bool HasSelectedCamera { get; }

    EventHandler<CaptureDeviceInfo>? SelectedCameraChanged { get; set; }

    EventHandler<DeviceEventArgs>? DeviceConnectionStatusChanged { get; set; }

    Task<IReadOnlyList<CaptureDeviceInfo>> EnumerateAllAsync(CancellationToken ct = default);

    /// <summary>Opens a camera and makes it the selected one; null when it cannot be opened.</summary>
    Task<ICaptureDevice?> OpenAsync(CaptureDeviceInfo id, CancellationToken ct = default);

    Task<ICaptureDevice?> AddCameraToEventAsync(CaptureDeviceInfo id, CancellationToken ct = default);

    Task RemoveCameraFromEventAsync(CaptureDeviceInfo camera, CancellationToken ct = default);

    /// <summary>Unique ids of the cameras added to the current event.</summary>
    IReadOnlyList<string> GetAddedCameraIds();

    Task TryStartLiveViewWithFallbackAsync(CancellationToken ct = default);

    /// <summary>Preview brightness saved for the selected camera.</summary>
    int GetSelectedCameraBrightness();

    bool CanUseAutomaticRotation { get; }

    bool IsSelectedCameraRotationAutomatic { get; }

    void SetSelectedCameraRotationManually(CameraRotation rotation);

    void ResetSelectedCameraRotationToAutomatic();

    #endregion

    #region Reconnect and errors

    bool IsReconnecting { get; }

    string? ReconnectingTargetUniqueId { get; }

    event EventHandler? ReconnectStateChanged;

    EventHandler<Exception>? CameraError { get; set; }

    /// <summary>Message of the last camera error not yet shown to the user.</summary>
    string? PendingCameraErrorMessage { get; }

    void ConsumePendingCameraError();

    /// <summary>Localisation key of the message shown when the selected camera is disconnected.</summary>
    string DisconnectMessageKey { get; }

    #endregion

    #region DSLR settings

    CameraSettingsMismatch? PendingSettingsMismatch { get; }

    event EventHandler<CameraSettingsMismatch>? CameraSettingsMismatchDetected;

    /// <summary>True restores the saved settings to the camera; false keeps the camera's own.</summary>
    void ResolveSettingsMismatch(bool restoreApplied);

    void RequestDslrImageQualityRecheck(string reason = "bilinmeyen");

    #endregion

    #region Camera-triggered capture

    bool IsCameraTriggeredCaptureActive { get; }

    bool SupportsCameraTriggeredCapture { get; }

    bool SupportsCameraTriggeredVideo { get; }

    event EventHandler<CameraTriggeredPhoto>? CameraTriggeredPhotoReceived;

    void UseCameraTriggeredPhotoForNextCapture(CameraTriggeredPhoto photo);

    void DiscardPendingCameraTriggeredPhoto(string reason);

    #endregion

    #region Capture results

    CaptureResultRepository CaptureResultRepository { get; }

    /// <summary>Gallery of the captured results.</summary>
    ObservableCollection<IGalleryItemBase> AllResults { get; }

    EventHandler<CaptureResultEntity>? CaptureResultSynced { get; set; }

    /// <summary>Creates and stores a new capture entry for the request.</summary>
    CaptureResultEntity GenerateNewCaptureSession(CaptureRequest request);

    /// <summary>Captures into the given entry with the selected camera.</summary>
    Task CaptureAsync(CaptureResultEntity entity);

    Task CancelCaptureAsync();

    /// <summary>Completes the entry from a media item already in the library.</summary>
    bool CompleteCaptureFromMedia(CaptureResultEntity entity, MediaLocalEntity media);

    CaptureResultEntity ApproveCapture(CaptureResultEntity entity);

    void MarkAsSynced(int localId, string cloudId);

    #endregion
}
