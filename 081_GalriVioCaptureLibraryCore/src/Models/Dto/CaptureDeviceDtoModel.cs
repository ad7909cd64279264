/*
 * Carries a capture device as exchanged with the service, with its rotation, preview mirroring and
 * brightness, a settings snapshot as JSON and its device info.
 */
using System;
using GalriVio.CaptureLibrary.Core.Enums;

namespace GalriVio.CaptureLibrary.Core.Models.Dto;

public class CaptureDeviceDtoModel
{
    public string CloudId { get; set; } = null!;
    public string UniqueId { get; set; } = null!;
    public CameraRotation Rotation { get; set; }
    public PreviewMirrorMode PreviewMirror { get; set; } = PreviewMirrorMode.None;
    public int PreviewBrightness { get; set; }
    public bool IsResultMirror { get; set; } = false;
    /// <summary>
    /// Defaults to an empty JSON array.
    /// </summary>
    public string SettingsSnapshotJson { get; set; } = "[]";
    public CaptureDeviceInfo CapturedDeviceInfo { get; set; } = null!;
    public DateTime ServerUpdatedAtUtc { get; set; }
}
