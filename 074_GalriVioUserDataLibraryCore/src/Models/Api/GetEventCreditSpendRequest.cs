namespace GalriVio.UserDataLibrary.Core.Models.Api;

/// <summary>
/// Lists longer than MaxEventCount have to be split across several calls.
/// </summary>
public class GetEventCreditSpendRequest
{
    /// <summary>
    /// Maximum events per call — bounds the single cross-table join.
    /// </summary>
    public const int MaxEventCount = 500;

    /// <summary>
    /// Cloud event ids. Unknown/unowned ids are absent from the response
    /// (the caller falls back to its local estimate); auth decides visibility.
    /// </summary>
    public List<string> EventCloudIds { get; set; } = new();
}
