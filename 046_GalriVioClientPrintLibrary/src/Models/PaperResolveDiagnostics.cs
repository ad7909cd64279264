using GalriVio.PrintLibrary.Core.Models;

namespace GalriVio.Client.PrintLibrary.Models;

/// <summary>
/// Per-job audit of which paper size was applied to a CUPS job and whether
/// the size was lost in transit.
/// </summary>
public sealed class PaperResolveDiagnostics
{
    public int    RawKind             { get; set; }
    public string PaperName           { get; set; } = string.Empty;
    /// <summary>
    /// String fields start with fixed defaults ("none", "driver", "off", empty), so a job that
    /// skips a step still reports non-null text.
    /// </summary>
    public string Tier                { get; set; } = "none";

    /// <summary>Declared image dimensions.</summary>
    public string Declared            { get; set; } = string.Empty;

    public int    PaperWidth          { get; set; }
    public int    PaperHeight         { get; set; }
    public string MediaSource         { get; set; } = "driver";   // tray that was sent with the job
    public int    ReadyCount          { get; set; }               // media sources reported ready
    public bool   PreferencesApplied  { get; set; }
    /// <summary>
    /// Only meaningful when an override was requested; otherwise it stays false.
    /// </summary>
    public bool   ForcedOverrideMissed{ get; set; }               // override but no ready match
    public bool   SizeMismatch        { get; set; }               // chosen vs declared differ
    public string FailReason          { get; set; } = string.Empty;
    public string Cut                 { get; set; } = "off";     // on | off
    public string AvailableForms      { get; set; } = string.Empty;
}
