/*
 * Carries a camera settings analysis request: the image by cloud id, current setting values by
 * name, and allowed values per setting.
 */
using System.Collections.Generic;

namespace GalriVio.CaptureLibrary.Core.Models.Api;

public class AnalyzeCameraSettingsRequest
{
    public string ImageCloudId { get; set; } = null!;
    public Dictionary<string, string> CurrentSettings { get; set; } = null!;
    public Dictionary<string, List<string>> AvailableValues { get; set; } = null!;
    public string CameraModel { get; set; } = null!;
    public string AdditionalContext { get; set; }
}
