/*
 * Catalogue of the image generation models an AI effect can run on. Each model is a shared static
 * instance holding its enum type, quality tier, display name, credit prices and an estimated run
 * time. GetAiEffectModel picks an instance, normally from the provider and quality stored on an
 * effect, and GetProvider maps an instance's Type back to its provider. AiEffectDtoModel resolves
 * its Model through the provider overload. AiEffectGenerateRunRequest then reads the credit price
 * from that model, and AiEffectDtoModel adds extra time to the model's base run time.
 */
using GalriVio.AiEffectLibrary.Core.Models.Dto;

namespace GalriVio.AiEffectLibrary.Core.Models;

/// <summary>
/// The static fields below are shared by every caller, because both lookups return these same
/// references rather than copies. Since the properties have public setters, setting one on a
/// returned model changes it everywhere.
/// </summary>
public class AiEffectModel
{
    /// <summary>
    /// Member values are explicit and run from 4 to 25 without gaps, so reordering or inserting
    /// members does not renumber existing ones. A new member is only reachable once it has an
    /// instance below, a case in GetProvider and a branch in the provider overload.
    /// </summary>
    public enum AiEffectModelType
    {
        NanoBanana = 4,
        NanoBananaPro1K = 5,
        NanoBananaPro2K = 6,
        NanoBananaPro4K = 7,
        NanoBanana2_1K = 8,
        NanoBanana2_2K = 9,
        NanoBanana2_4K = 10,
        GptImage2 = 11,
        NanoBanana2Lite = 12,
        NanoBananaV21_1K = 13,
        NanoBananaV21_2K = 14,
        NanoBananaV21_4K = 15,
        GptImage25FlareLow = 16,
        GptImage25FlareMedium = 17,
        GptImage25FlareHigh = 18,
        GptImage25FlareXHigh = 19,
        GptImage25FlareMax = 20,
        GptImage25SunburstLow = 21,
        GptImage25SunburstMedium = 22,
        GptImage25SunburstHigh = 23,
        GptImage25SunburstXHigh = 24,
        GptImage25SunburstMax = 25
    }

    /// <summary>
    /// NanoBanana and GptImage2 set no Quality, so theirs stays at the enum's default value; the
    /// provider overload returns them whatever quality is requested.
    /// </summary>
    public static readonly AiEffectModel NanoBanana = new()
    {
        Type = AiEffectModelType.NanoBanana,
        Name = "Nano Banana",
        RequiredTestCredits = 3,
        RequiredCredits = 6,
        EstimatedGenerationTimeSeconds = 14
    };

    /// <summary>
    /// In the entries here RequiredTestCredits is about half of RequiredCredits, for example 5 of
    /// 10 here, 7 of 15 at 2K and 5 of 9 for the 2.1 2K tier. AiEffectGenerateRunRequest charges
    /// the test price when IsTestRequest is set.
    /// </summary>
    public static readonly AiEffectModel NanoBanana2_1K = new()
    {
        Type = AiEffectModelType.NanoBanana2_1K,
        Quality = AiEffectQuality.Quality1K,
        Name = "Banana 2 1K",
        RequiredTestCredits = 5,
        RequiredCredits = 10,
        EstimatedGenerationTimeSeconds = 17
    };

    public static readonly AiEffectModel NanoBanana2_2K = new()
    {
        Type = AiEffectModelType.NanoBanana2_2K,
        Quality = AiEffectQuality.Quality2K,
        Name = "Banana 2 2K",
        RequiredTestCredits = 7,
        RequiredCredits = 15,
        EstimatedGenerationTimeSeconds = 27
    };

    /// <summary>
    /// The 4K tiers roughly triple the 1K estimated time: 52 seconds against 17, for both Banana 2
    /// and Banana 2.1.
    /// </summary>
    public static readonly AiEffectModel NanoBanana2_4K = new()
    {
        Type = AiEffectModelType.NanoBanana2_4K,
        Quality = AiEffectQuality.Quality4K,
        Name = "Banana 2 4K",
        RequiredTestCredits = 12,
        RequiredCredits = 24,
        EstimatedGenerationTimeSeconds = 52
    };

    /// <summary>
    /// Lite matches the plain NanoBanana price, 6 credits and 3 for tests, with one second more
    /// estimated time.
    /// </summary>
    public static readonly AiEffectModel NanoBanana2Lite = new()
    {
        Type = AiEffectModelType.NanoBanana2Lite,
        Quality = AiEffectQuality.Quality1K,
        Name = "Banana 2 Lite",
        RequiredTestCredits = 3,
        RequiredCredits = 6,
        EstimatedGenerationTimeSeconds = 15
    };

    public static readonly AiEffectModel NanoBananaV21_1K = new()
    {
        Type = AiEffectModelType.NanoBananaV21_1K,
        Quality = AiEffectQuality.Quality1K,
        Name = "Banana 2.1 1K",
        RequiredTestCredits = 3,
        RequiredCredits = 6,
        EstimatedGenerationTimeSeconds = 17
    };

    /// <summary>
    /// The 2.1 tiers are priced below the matching Banana 2 tiers, 9 against 15 credits at 2K and
    /// 20 against 24 at 4K, with the same estimated times.
    /// </summary>
    public static readonly AiEffectModel NanoBananaV21_2K = new()
    {
        Type = AiEffectModelType.NanoBananaV21_2K,
        Quality = AiEffectQuality.Quality2K,
        Name = "Banana 2.1 2K",
        RequiredTestCredits = 5,
        RequiredCredits = 9,
        EstimatedGenerationTimeSeconds = 27
    };

    public static readonly AiEffectModel NanoBananaV21_4K = new()
    {
        Type = AiEffectModelType.NanoBananaV21_4K,
        Quality = AiEffectQuality.Quality4K,
        Name = "Banana 2.1 4K",
        RequiredTestCredits = 10,
        RequiredCredits = 20,
        EstimatedGenerationTimeSeconds = 52
    };

    /// <summary>
    /// Pro 1K and Pro 2K cost the same 22 credits and differ only in estimated time, 31 against 34
    /// seconds.
    /// </summary>
    public static readonly AiEffectModel NanoBananaPro1K = new()
    {
        Type = AiEffectModelType.NanoBananaPro1K,
        Quality = AiEffectQuality.Quality1K,
        Name = "Banana Pro 1K",
        RequiredTestCredits = 11,
        RequiredCredits = 22,
        EstimatedGenerationTimeSeconds = 31
    };

    public static readonly AiEffectModel NanoBananaPro2K = new()
    {
        Type = AiEffectModelType.NanoBananaPro2K,
        Quality = AiEffectQuality.Quality2K,
        Name = "Banana Pro 2K",
        RequiredTestCredits = 11,
        RequiredCredits = 22,
        EstimatedGenerationTimeSeconds = 34
    };

    /// <summary>
    /// Pro 4K is the most expensive of the Nano entries, at 42 credits and 67 seconds.
    /// </summary>
    public static readonly AiEffectModel NanoBananaPro4K = new()
    {
        Type = AiEffectModelType.NanoBananaPro4K,
        Quality = AiEffectQuality.Quality4K,
        Name = "Banana Pro 4K",
        RequiredTestCredits = 21,
        RequiredCredits = 42,
        EstimatedGenerationTimeSeconds = 67
    };

    /// <summary>
    /// GptImage2 has the lowest price, 6 credits, yet a 40 second estimate, longer than several
    /// higher-priced models.
    /// </summary>
    public static readonly AiEffectModel GptImage2 = new()
    {
        Type = AiEffectModelType.GptImage2,
        Name = "GPT Image 2",
        RequiredTestCredits = 3,
        RequiredCredits = 6,
        EstimatedGenerationTimeSeconds = 40
    };

    // GPT Image 2.5 matrisi (2 saglayici x 5 kalite). Krediler kaliteyle artar
    // (Medium>Low, High x2.4, XHigh x1.8-2.0, Max x2.0).
    public static readonly AiEffectModel GptImage25FlareLow = new()
    {
        Type = AiEffectModelType.GptImage25FlareLow,
        Quality = AiEffectQuality.QualityLow,
        Name = "GPT Image 2.5 Flare Low",
        RequiredTestCredits = 3,
        RequiredCredits = 6,
        EstimatedGenerationTimeSeconds = 18
    };

    public static readonly AiEffectModel GptImage25FlareMedium = new()
    {
        Type = AiEffectModelType.GptImage25FlareMedium,
        Quality = AiEffectQuality.QualityMedium,
        Name = "GPT Image 2.5 Flare Medium",
        RequiredTestCredits = 5,
        RequiredCredits = 10,
        EstimatedGenerationTimeSeconds = 20
    };

    public static readonly AiEffectModel GptImage25FlareHigh = new()
    {
        Type = AiEffectModelType.GptImage25FlareHigh,
        Quality = AiEffectQuality.QualityHigh,
        Name = "GPT Image 2.5 Flare High",
        RequiredTestCredits = 12,
        RequiredCredits = 24,
        EstimatedGenerationTimeSeconds = 29
    };

    public static readonly AiEffectModel GptImage25FlareXHigh = new()
    {
        Type = AiEffectModelType.GptImage25FlareXHigh,
        Quality = AiEffectQuality.QualityXHigh,
        Name = "GPT Image 2.5 Flare XHigh",
        RequiredTestCredits = 23,
        RequiredCredits = 45,
        EstimatedGenerationTimeSeconds = 36
    };

    public static readonly AiEffectModel GptImage25FlareMax = new()
    {
        Type = AiEffectModelType.GptImage25FlareMax,
        Quality = AiEffectQuality.QualityMax,
        Name = "GPT Image 2.5 Flare Max",
        RequiredTestCredits = 45,
        RequiredCredits = 90,
        EstimatedGenerationTimeSeconds = 66
    };

    /// <summary>
    /// Each Sunburst tier costs exactly what the Flare tier of the same quality costs. Only the
    /// estimated times differ, running from 27 to 158 seconds against Flare's 18 to 66.
    /// </summary>
    public static readonly AiEffectModel GptImage25SunburstLow = new()
    {
        Type = AiEffectModelType.GptImage25SunburstLow,
        Quality = AiEffectQuality.QualityLow,
        Name = "GPT Image 2.5 Sunburst Low",
        RequiredTestCredits = 3,
        RequiredCredits = 6,
        EstimatedGenerationTimeSeconds = 27
    };

    public static readonly AiEffectModel GptImage25SunburstMedium = new()
    {
        Type = AiEffectModelType.GptImage25SunburstMedium,
        Quality = AiEffectQuality.QualityMedium,
        Name = "GPT Image 2.5 Sunburst Medium",
        RequiredTestCredits = 5,
        RequiredCredits = 10,
        EstimatedGenerationTimeSeconds = 32
    };

    public static readonly AiEffectModel GptImage25SunburstHigh = new()
    {
        Type = AiEffectModelType.GptImage25SunburstHigh,
        Quality = AiEffectQuality.QualityHigh,
        Name = "GPT Image 2.5 Sunburst High",
        RequiredTestCredits = 12,
        RequiredCredits = 24,
        EstimatedGenerationTimeSeconds = 58
    };

    public static readonly AiEffectModel GptImage25SunburstXHigh = new()
    {
        Type = AiEffectModelType.GptImage25SunburstXHigh,
        Quality = AiEffectQuality.QualityXHigh,
        Name = "GPT Image 2.5 Sunburst XHigh",
        RequiredTestCredits = 23,
        RequiredCredits = 45,
        EstimatedGenerationTimeSeconds = 84
    };

    public static readonly AiEffectModel GptImage25SunburstMax = new()
    {
        Type = AiEffectModelType.GptImage25SunburstMax,
        Quality = AiEffectQuality.QualityMax,
        Name = "GPT Image 2.5 Sunburst Max",
        RequiredTestCredits = 45,
        RequiredCredits = 90,
        EstimatedGenerationTimeSeconds = 158
    };

    /// <summary>
    /// Identifies the instance; GetProvider derives the provider from this value alone.
    /// </summary>
    public AiEffectModelType Type { get; set; }

    public AiEffectQuality Quality { get; set; }

    public string Name { get; set; } = null!;

    /// <summary>
    /// Price of a normal run; AiEffectGenerateRunRequest falls back to 6 when it has no effect
    /// data.
    /// </summary>
    public int RequiredCredits { get; set; }

    public int RequiredTestCredits { get; set; }

    /// <summary>
    /// Base time for the model alone; AiEffectDtoModel adds 15 seconds for face swap and 5 for an
    /// uploaded background image.
    /// </summary>
    public int EstimatedGenerationTimeSeconds { get; set; }

    /// <summary>
    ///     Obsolete tip-tabanli overload — eksik case'leri var, bilinmeyen
    ///     enum degerleri sessizce GptImage2 donuyor. Saglayici + kalite
    ///     overload'unu kullanin.
    /// </summary>
    [Obsolete("Eksik model case'leri var, bilinmeyen tip sessizce GptImage2 doner. Saglayici + kalite alan asiri yuklemeyi kullanin.")]
    public static AiEffectModel GetAiEffectModel(AiEffectModelType type)
    {
        return type switch
        {
            AiEffectModelType.NanoBanana => NanoBanana,
            AiEffectModelType.NanoBanana2Lite => NanoBanana2Lite,
            AiEffectModelType.NanoBananaV21_1K => NanoBananaV21_1K,
            AiEffectModelType.NanoBananaV21_2K => NanoBananaV21_2K,
            AiEffectModelType.NanoBananaV21_4K => NanoBananaV21_4K,
            AiEffectModelType.NanoBananaPro2K => NanoBananaPro2K,
            AiEffectModelType.NanoBananaPro4K => NanoBananaPro4K,
            AiEffectModelType.GptImage2 => GptImage2,
            AiEffectModelType.GptImage25FlareLow => GptImage25FlareLow,
            AiEffectModelType.GptImage25FlareMedium => GptImage25FlareMedium,
            AiEffectModelType.GptImage25FlareHigh => GptImage25FlareHigh,
            AiEffectModelType.GptImage25FlareXHigh => GptImage25FlareXHigh,
            AiEffectModelType.GptImage25FlareMax => GptImage25FlareMax,
            AiEffectModelType.GptImage25SunburstLow => GptImage25SunburstLow,
            AiEffectModelType.GptImage25SunburstMedium => GptImage25SunburstMedium,
            AiEffectModelType.GptImage25SunburstHigh => GptImage25SunburstHigh,
            AiEffectModelType.GptImage25SunburstXHigh => GptImage25SunburstXHigh,
            AiEffectModelType.GptImage25SunburstMax => GptImage25SunburstMax,
            _ => GptImage2
        };
    }

    /// <summary>
    /// The choice is made from provider and quality. Each provider has one branch that always
    /// returns, any quality a branch does not list falls to that provider's lowest tier, and a
    /// provider with no branch yields GptImage2.
    /// </summary>
    public static AiEffectModel GetAiEffectModel(
        AiEffectProvider provider,
        bool referenceOriginalEnabled,
        bool ImagePromptEnabled,
        AiEffectStyle aiEffectStyle,
        AiEffectQuality quality)
    {
        // Banana 2, Pro and 2.1 follow one pattern: only Quality2K and Quality4K are matched, and
        // anything else, Quality1K or a GPT tier such as QualityHigh, returns the 1K model.
        // Example: NanoBananaPro with Quality2K returns NanoBananaPro2K, at 22 credits and 34
        // seconds.
        if (provider == AiEffectProvider.NanoBanana2)
        {
            if (quality == AiEffectQuality.Quality2K)
            {
                return NanoBanana2_2K;
            }

            if (quality == AiEffectQuality.Quality4K)
            {
                return NanoBanana2_4K;
            }

            return NanoBanana2_1K;
        }

        if (provider == AiEffectProvider.NanoBananaPro)
        {
            if (quality == AiEffectQuality.Quality2K)
            {
                return NanoBananaPro2K;
            }

            if (quality == AiEffectQuality.Quality4K)
            {
                return NanoBananaPro4K;
            }

            return NanoBananaPro1K;
        }

        if (provider == AiEffectProvider.NanoBananaV21)
        {
            if (quality == AiEffectQuality.Quality2K)
            {
                return NanoBananaV21_2K;
            }

            if (quality == AiEffectQuality.Quality4K)
            {
                return NanoBananaV21_4K;
            }

            return NanoBananaV21_1K;
        }

        // Lite and NanoBanana ignore the requested quality entirely.
        if (provider == AiEffectProvider.NanoBanana2Lite)
        {
            return NanoBanana2Lite;
        }

        if (provider == AiEffectProvider.NanoBanana)
        {
            return NanoBanana;
        }

        // GptImage2 has a single model, so quality is not consulted.
        if (provider == AiEffectProvider.GptImage2)
        {
            return GptImage2;
        }

        // Only the four named GPT tiers are matched. Any other quality, including Quality1K to
        // Quality4K, returns the Low model; for example, Quality4K here gives GptImage25FlareLow
        // at 6 credits.
        if (provider == AiEffectProvider.GptImage25Flare)
        {
            if (quality == AiEffectQuality.QualityMax)
            {
                return GptImage25FlareMax;
            }

            if (quality == AiEffectQuality.QualityXHigh)
            {
                return GptImage25FlareXHigh;
            }

            if (quality == AiEffectQuality.QualityHigh)
            {
                return GptImage25FlareHigh;
            }

            if (quality == AiEffectQuality.QualityMedium)
            {
                return GptImage25FlareMedium;
            }

            return GptImage25FlareLow;
        }

        // Same mapping as the Flare branch; for example, QualityXHigh here returns
        // GptImage25SunburstXHigh, at 45 credits and 84 seconds.
        if (provider == AiEffectProvider.GptImage25Sunburst)
        {
            if (quality == AiEffectQuality.QualityMax)
            {
                return GptImage25SunburstMax;
            }

            if (quality == AiEffectQuality.QualityXHigh)
            {
                return GptImage25SunburstXHigh;
            }

            if (quality == AiEffectQuality.QualityHigh)
            {
                return GptImage25SunburstHigh;
            }

            if (quality == AiEffectQuality.QualityMedium)
            {
                return GptImage25SunburstMedium;
            }

            return GptImage25SunburstLow;
        }

        // Reached by any provider value the branches above do not name.
        return GptImage2;
    }

    /// <summary>
    /// Inverse of the provider overload: for every instance defined here, passing GetProvider() and
    /// the instance's own Quality back into GetAiEffectModel returns that same instance. Every enum
    /// member has a case, so the GptImage2 default is hit only by an undefined numeric Type.
    /// </summary>
    public AiEffectProvider GetProvider()
    {
        return Type switch
        {
            AiEffectModelType.NanoBanana => AiEffectProvider.NanoBanana,
            AiEffectModelType.NanoBananaPro1K => AiEffectProvider.NanoBananaPro,
            AiEffectModelType.NanoBananaPro2K => AiEffectProvider.NanoBananaPro,
            AiEffectModelType.NanoBananaPro4K => AiEffectProvider.NanoBananaPro,
            AiEffectModelType.NanoBanana2_1K => AiEffectProvider.NanoBanana2,
            AiEffectModelType.NanoBanana2_2K => AiEffectProvider.NanoBanana2,
            AiEffectModelType.NanoBanana2_4K => AiEffectProvider.NanoBanana2,
            AiEffectModelType.NanoBananaV21_1K => AiEffectProvider.NanoBananaV21,
            AiEffectModelType.NanoBananaV21_2K => AiEffectProvider.NanoBananaV21,
            AiEffectModelType.NanoBananaV21_4K => AiEffectProvider.NanoBananaV21,
            AiEffectModelType.NanoBanana2Lite => AiEffectProvider.NanoBanana2Lite,
            AiEffectModelType.GptImage2 => AiEffectProvider.GptImage2,
            AiEffectModelType.GptImage25FlareLow => AiEffectProvider.GptImage25Flare,
            AiEffectModelType.GptImage25FlareMedium => AiEffectProvider.GptImage25Flare,
            AiEffectModelType.GptImage25FlareHigh => AiEffectProvider.GptImage25Flare,
            AiEffectModelType.GptImage25FlareXHigh => AiEffectProvider.GptImage25Flare,
            AiEffectModelType.GptImage25FlareMax => AiEffectProvider.GptImage25Flare,
            AiEffectModelType.GptImage25SunburstLow => AiEffectProvider.GptImage25Sunburst,
            AiEffectModelType.GptImage25SunburstMedium => AiEffectProvider.GptImage25Sunburst,
            AiEffectModelType.GptImage25SunburstHigh => AiEffectProvider.GptImage25Sunburst,
            AiEffectModelType.GptImage25SunburstXHigh => AiEffectProvider.GptImage25Sunburst,
            AiEffectModelType.GptImage25SunburstMax => AiEffectProvider.GptImage25Sunburst,
            _ => AiEffectProvider.GptImage2
        };
    }
}
