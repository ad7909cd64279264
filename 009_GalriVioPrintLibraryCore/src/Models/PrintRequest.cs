/*
 * Print job parameters sent between devices: source and target device ids, the image to print by
 * cloud id and local id, and layout settings. Margins, pans, scales and the declared size are
 * stored as given, with no range checks. Each of the three layout flags defaults to false.
 */
using GalriVio.AuthLibrary.Core.Models;
using GalriVio.AuthLibrary.Core.Models.Dto;
using Newtonsoft.Json;

namespace GalriVio.PrintLibrary.Core.Models;

public class PrintRequest
{
    #region VBB Properties
    public string? TargetDeviceUniqueIdentifier { get; set; }
    public string? SourceDeviceUniqueIdentifier { get; set; }
    public string? ImageCloudId { get; set; }
    public int ImageLocalId { get; set; }
    #endregion

    #region PrintStation Specific Properties
    public int MarginTop { get; set; }
    public int MarginBottom { get; set; }
    public int MarginLeft { get; set; }
    public int MarginRight { get; set; }
    public float HorizontalPan { get; set; }
    public float VerticalPan { get; set; }
    public string? PrinterName { get; set; }
    #endregion

    #region Declared Size + Scale
    /// <summary>
    /// Null when the request declares no size, so readers must check it before using Aspect or
    /// IsStrip.
    /// </summary>
    public DeclaredPrintSize? DeclaredSize { get; set; }

    /// <summary>
    /// Horizontal scale from the editor screen. 1.0 by default.
    /// </summary>
    public float HorizontalScale { get; set; } = 1.0f;

    /// <summary>
    /// Vertical scale from the editor screen. 1.0 by default.
    /// </summary>
    public float VerticalScale { get; set; } = 1.0f;

    /// <summary>
    /// Defaults to false, independent of the Printer2InchCutEnabled setting key.
    /// </summary>
    public bool Use2InchCut { get; set; } = false;

    public bool CombineTwoUp { get; set; } = false;

    public bool PrintTwoAtOnce { get; set; } = false;
    #endregion
}
