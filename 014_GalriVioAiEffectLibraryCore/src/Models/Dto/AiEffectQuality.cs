/*
 * Lists quality levels with display descriptions; the resolution and named levels share one
 * numbering.
 */
using System.ComponentModel;

namespace GalriVio.AiEffectLibrary.Core.Models.Dto;

public enum AiEffectQuality
{
    [Description("1K")] Quality1K = 1,
    [Description("2K")] Quality2K = 2,
    [Description("4K")] Quality4K = 3,
    [Description("Low")] QualityLow = 4,
    [Description("Medium")] QualityMedium = 5,
    [Description("High")] QualityHigh = 6,
    [Description("XHigh")] QualityXHigh = 7,
    [Description("Max")] QualityMax = 8,
    /// <summary>
    /// NotSelected is zero, so a default-initialised value reads as NotSelected.
    /// </summary>
    NotSelected = 0,
}
