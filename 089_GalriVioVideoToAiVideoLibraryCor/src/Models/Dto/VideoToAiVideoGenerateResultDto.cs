using GalriVio.VideoToAiVideoLibrary.Core.Models.Api;

namespace GalriVio.VideoToAiVideoLibrary.Core.Models.Dto;

/// <summary>
/// AI Video uretim sonucu icin getresult DTO'su.
/// </summary>
public class VideoToAiVideoGenerateResultDto
{
    public string? CloudId { get; set; }
    /// <summary>
    /// Completed and Success are independent flags, so a finished result can still report Success
    /// as false. Read both before using ResultVideoCloudId.
    /// </summary>
    public bool Completed { get; set; }
    public bool Success { get; set; }
    public string? Message { get; set; }

    /// <summary>
    /// Sonucta uretilen AI video kaydinin CloudId'si.
    /// </summary>
    public string? ResultVideoCloudId { get; set; }

    /// <summary>
    /// Tüketilen toplam kredi miktari.
    /// </summary>
    public float CreditsConsumed { get; set; }

    /// <summary>
    /// Sonuca ait orijinal run request.
    /// </summary>
    public VideoToAiVideoGenerateRunRequest? Request { get; set; }
}
