/*
 * Camera permission contract; PermissionGranted has empty default accessors, so an implementation
 * that doesn't override it drops every subscription.
 */
using GalriVio.Client.CaptureLibrary.Enums;

namespace GalriVio.Client.CaptureLibrary.Interfaces;

public interface ICameraPermissionService
{
    Task<bool> EnsureCameraPermissionAsync();
    Task<CameraPermissionState> RequestCameraPermissionAsync(
        bool showDeniedWarning = true,
        bool userInitiated = false);

    event EventHandler? PermissionGranted { add { } remove { } }
}
