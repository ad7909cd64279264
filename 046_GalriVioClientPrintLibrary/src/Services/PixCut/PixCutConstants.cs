namespace GalriVio.Client.PrintLibrary.Services.PixCut;

/// <summary>
/// Fixed values of the PixCut printer's state reports.
/// </summary>
public static class PixCutConstants
{
    /// <summary>First sub-state of the cutting phase (printer-sub-state and job-sub-state).</summary>
    public const int FirstCutSubState = 3030;

    /// <summary>Last sub-state of the cutting phase.</summary>
    public const int LastCutSubState = 3039;

    /// <summary>True when the sub-state says the knife is working (3030..3039).</summary>
    public static bool IsCutPhase(int subState) => subState is >= FirstCutSubState and <= LastCutSubState;
}
