/*
 * Holds relative route strings for capture results, camera settings analysis and capture devices;
 * as compile-time constants they are baked into each caller at build time.
 */
namespace GalriVio.CaptureLibrary.Core;

public static class CaptureEndpoints
{
    public const string CreateCaptureResult = "/capture/create";
    public const string UpdateCaptureResult = "/capture/update";
    public const string AnalyzeCameraSettings = "/capture/analyze-settings";
    public const string CreateCaptureDevice = "/capture/device/create";
    public const string UpdateCaptureDevice = "/capture/device/update";
    public const string UpsertCaptureDevice = "/capture/device/upsert";
    public const string GetAllCaptureDevices = "/capture/device/getall";
}
