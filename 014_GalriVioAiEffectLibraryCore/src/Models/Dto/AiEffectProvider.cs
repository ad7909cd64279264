/*
 * Lists image-generation providers. The numeric values are explicit and have gaps, so each name
 * keeps its number whatever its position. Gemini and Grok carry no Description attribute.
 */
using System.ComponentModel;

namespace GalriVio.AiEffectLibrary.Core.Models.Dto;

public enum AiEffectProvider
{
    [Description("Nano Banana")]
    NanoBanana = 0,
    [Description("Nano Banana Pro")]
    NanoBananaPro = 1,
    [Description("GPT Image 2")]
    GptImage2 = 3,
    [Description("Nano Banana 2")]
    NanoBanana2 = 5,
    [Description("Nano Banana 2 Lite")]
    NanoBanana2Lite = 6,
    [Description("Nano Banana 2.1")]
    NanoBananaV21 = 7,
    [Description("GPT Image 2.5 Flare")]
    GptImage25Flare = 8,
    [Description("GPT Image 2.5 Sunburst")]
    GptImage25Sunburst = 9,
    Gemini = 11,
    Grok = 13,
}
