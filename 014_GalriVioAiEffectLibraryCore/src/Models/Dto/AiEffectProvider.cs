using System.ComponentModel;

namespace GalriVio.AiEffectLibrary.Core.Models.Dto;

/// <summary>
/// Numbers are explicit and 2 and 4 are unused. Renumbering or reusing one changes the meaning of
/// any value already stored as a number.
/// </summary>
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
    NanoBanana1 = 10,
    Gemini = 11,
    Google = 12,
    Grok = 13,
    NanaBanana = 14,
    NanaBanana2 = 15,
    OpenAI = 16,
    OpenAi = 17,
    OpenAi2 = 18,
    OpenAi3 = 19,
    OpenAiV25Flare = 20,
    OpenAiV25Sunburst = 21,
    Replicate = 22,
}
