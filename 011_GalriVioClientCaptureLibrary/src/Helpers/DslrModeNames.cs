namespace GalriVio.Client.CaptureLibrary.Helpers;

/// <summary>
/// Sorts the shooting-mode names a DSLR reports (mode dial / AE mode) into creative modes,
/// basic-zone (automatic) modes and the movie position.
/// </summary>
public static class DslrModeNames
{
    private static readonly HashSet<string> CreativeModes = new(StringComparer.OrdinalIgnoreCase)
    {
        "P", "Tv", "Av", "M", "B", "Bulb", "Fv", "A-DEP", "DEP", "C1", "C2", "C3",
    };

    /// <summary>Modes where the photographer sets exposure (P, Tv, Av, M, Bulb, ...).</summary>
    public static bool IsCreative(string? mode)
        => !string.IsNullOrWhiteSpace(mode) && CreativeModes.Contains(mode.Trim());

    /// <summary>The mode dial stands on the movie position.</summary>
    public static bool IsMovieDial(string? mode)
        => !string.IsNullOrWhiteSpace(mode)
           && (mode.Contains("movie", StringComparison.OrdinalIgnoreCase)
               || mode.Contains("video", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Automatic (basic-zone) modes: a known name that is neither creative nor movie. Unknown
    /// codes ("raw_N") are not counted.
    /// </summary>
    public static bool IsBasicZone(string? mode)
        => !string.IsNullOrWhiteSpace(mode)
           && !IsCreative(mode)
           && !IsMovieDial(mode)
           && !mode.StartsWith("raw_", StringComparison.OrdinalIgnoreCase);
}
