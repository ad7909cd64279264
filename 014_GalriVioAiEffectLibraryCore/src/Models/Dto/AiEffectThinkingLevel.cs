/*
 * Lists thinking levels with Turkish display descriptions; SystemDefault is zero, so default
 * values select it.
 */
using System.ComponentModel;

namespace GalriVio.AiEffectLibrary.Core.Models.Dto;

public enum AiEffectThinkingLevel
{
    [Description("Sistem varsayılanı")] SystemDefault = 0,
    [Description("Hızlı")] Minimal = 1,
    [Description("Dengeli")] Medium = 2,
    [Description("En iyi")] High = 3
}
