#nullable disable

namespace GalriVio.Client.CaptureLibrary.Models;

/// <summary>Serializable key/value pair used to persist a device's settings.</summary>
public sealed record CameraSettingLog(string Key, string Value);
