namespace GalriVio.VideoToAiVideoLibrary.Core.Models.Api;

/// <summary>
/// ResultEntityCloudId is nullable, so polling callers must set it themselves.
/// </summary>
public class VideoToAiVideoGenerateGetResultRequest
{
    /// <summary>
    /// Sonuc kaydinin entity CloudId'si (polling icin).
    /// </summary>
    public string? ResultEntityCloudId { get; set; }
}
