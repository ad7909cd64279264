namespace GalriVio.Client.CaptureLibrary.Interfaces;

/// <summary>
/// Snapshot of the preview swap options, serialised as string→string dictionaries.
/// </summary>
public sealed class PreviewSwapState
{
    /// <summary>
    /// Defaults keep the members non-null when a serialised snapshot omits them.
    /// </summary>
    public string Strategy { get; set; } = "";
    public Dictionary<string, string> Capture { get; set; } = new();
    public Dictionary<string, string> Written { get; set; } = new();
    public DateTime SavedAtUtc { get; set; }
}
