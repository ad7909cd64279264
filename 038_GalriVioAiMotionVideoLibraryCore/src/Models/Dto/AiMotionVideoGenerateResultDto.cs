using GalriVio.AiMotionVideoLibrary.Core.Models.Api;

namespace GalriVio.AiMotionVideoLibrary.Core.Models.Dto;

public class AiMotionVideoGenerateResultDto
{
    public string? CloudId { get; set; }

    /// <summary>
    /// Completed and Success are separate flags, so a finished run can report Success false with a
    /// Message.
    /// </summary>
    public bool Completed { get; set; }
    public bool Success { get; set; }
    public string? Message { get; set; }

    /// <summary>
    /// CloudId of the generated AI-motion video MediaItem (Success only).
    /// </summary>
    public string? ResultVideoCloudId { get; set; }

    public float CreditsConsumed { get; set; }

    public AiMotionVideoGenerateRunRequest? Request { get; set; }
}
