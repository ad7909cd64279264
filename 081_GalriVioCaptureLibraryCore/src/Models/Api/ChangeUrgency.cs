/*
 * Ranks how strongly a setting suggestion should be applied, lowest first.
 */
namespace GalriVio.CaptureLibrary.Core.Models.Api;

public enum ChangeUrgency
{
    None,
    Optional,
    Recommended,
    Critical,
}
