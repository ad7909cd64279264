/*
 * Holds app-wide default settings; ResultImageQualityValue starts at 70 when not set.
 */
namespace GalriVio.AppInformationLibrary.Core.Models;

public class AppGlobalSettings
{
    public int ResultImageQualityValue { get; set; } = 70;
}
