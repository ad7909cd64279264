/*
 * Immutable, value-compared print layout options, set only through init.
 */
using GalriVio.Client.SessionManagementLibrary.Data.Enums;

namespace GalriVio.Client.SessionManagementLibrary.Data.Models;

public sealed record SharingPrintLayout
{
    /// <summary>
    /// Shared instance with null sizes, false flags and FitMode at the enum's zero value.
    /// </summary>
    public static SharingPrintLayout Default { get; } = new();

    public int? WidthPx { get; init; }
    public int? HeightPx { get; init; }
    public bool Use2InchCut { get; init; }
    public bool CombineTwoUp { get; init; }
    public bool PrintTwoAtOnce { get; init; }
    public PrintFitMode FitMode { get; init; }
}
