/*
 * Describes one suggested change to a camera setting; Urgency starts at None unless set.
 */
namespace GalriVio.CaptureLibrary.Core.Models.Api;

public class CameraSettingSuggestion
{
    public string CurrentValue { get; set; } = null!;
    public string SuggestedValue { get; set; } = null!;
    public string Reasoning { get; set; } = null!;
    public ChangeUrgency Urgency { get; set; } = ChangeUrgency.None;
}
