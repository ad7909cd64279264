using GalriVio.Client.LocalDatabaseLibrary.Interfaces;

namespace GalriVio.Client.PrintLibrary.Models.Entities;

/// <summary>
/// Calibration of one printer on this device (scale and pan applied to every print) and the
/// test print paper last chosen for it.
/// </summary>
public class PrinterHardwareLocalEntity : IDbEntityObject
{
    public string? PrinterUniqueId { get; set; }
    public string? Name { get; set; }
    public double HorizontalScale { get; set; } = 1.0d;
    public double VerticalScale { get; set; } = 1.0d;
    public double HorizontalPan { get; set; }
    public double VerticalPan { get; set; }
    public string? TestPrintPaperName { get; set; }

    public int LocalId { get; set; }
    public DateTime GeneratedTime { get; set; }
    public DateTime UpdatedTime { get; set; }
    public bool Deleted { get; set; }
}
