/*
 * Two ways a print can be sized to its layout.
 */
namespace GalriVio.Client.SessionManagementLibrary.Data.Enums;

public enum PrintFitMode
{
    Fit,
    Fill
}
