namespace GalriVio.VideoToAiVideoLibrary.Core.Models;

/// <summary>
/// One catalog entry with its credit, duration and timing rules. The lookups only ever return the
/// static instances below, so a property set on one is seen by every caller.
/// </summary>
public class VideoToAiVideoModel
{
    /// <summary>
    /// Input video suresi yukari yuvarlanirken dusulen tolerans (sn).
    /// </summary>
    public const double DurationToleranceSeconds = 0.05;

    /// <summary>
    /// Model tipi.
    /// </summary>
    public VideoToAiVideoModelType Type { get; set; }

    /// <summary>
    /// Model adi.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Modelin gercek (ucretli) calistirmada gerektirdigi kredi.
    /// <see cref="CreditsPerSecond"/> 0 iken bu deger dogrudan kullanilir;
    /// pozitifse saniye basi oranla saniye bilgisiyle hesaplanir.
    /// </summary>
    public float RequiredCredits { get; set; } = 0;

    /// <summary>
    /// Modelin test (deneme modu) calistirmada gerektirdigi kredi.
    /// <see cref="CreditsPerSecond"/> 0 iken bu deger dogrudan kullanilir.
    /// </summary>
    public float RequiredTestCredits { get; set; } = 0;
    
    /// <summary>
    /// Tahmini tamamlanma suresi.
    /// </summary>
    public int EstimatedGenerationTimeSeconds { get; set; } = 0;

    /// <summary>
    /// Modelin render kalitesi.
    /// </summary>
    public VideoToAiVideoQuality Quality { get; set; }

    /// <summary>
    /// Bu model kalite tieri destekliyor mu?
    /// </summary>
    public bool HasQualityTiers { get; set; } = false;

    /// <summary>
    /// Saniye basi kredi maliyeti. 0 ise <see cref="RequiredCredits"/> mutlak
    /// deger olarak kullanilir (Grok gibi sabit maliyetli modeller).
    /// Pozitifse gercek maliyet <see cref="GetRequiredCredits(int, bool)"/> ile hesaplanir.
    /// </summary>
    public float CreditsPerSecond { get; set; } = 0;

    /// <summary>
    /// Saniye basi <i>deneme</i> (test mode) kredi maliyeti. 0 ise
    /// <see cref="CreditsPerSecond"/> kullanilir; o da 0 ise
    /// <see cref="RequiredTestCredits"/> mutlak olarak kullanilir (Grok gibi).
    /// </summary>
    public float TestCreditsPerSecond { get; set; } = 0;

    /// <summary>
    /// Bu model icin minimum cikti suresi (sn).
    /// </summary>
    public int MinDurationSeconds { get; set; } = 0;

    /// <summary>
    /// Bu model icin maksimum cikti suresi (sn).
    /// </summary>
    public int MaxDurationSeconds { get; set; } = 0;

    /// <summary>
    /// Input video icin izin verilen maksimum saniye.
    /// </summary>
    public double MaxInputVideoSeconds { get; set; } = 0;

    /// <summary>
    /// Input video icin izin verilen maksimum bytes.
    /// </summary>
    public long MaxInputVideoBytes { get; set; } = 0;

    /// <summary>
    /// Multi-segment modellerde input + extensions toplami icin
    /// toplam sure siniri. Grok gibi tek-segment modellerde 0.
    /// </summary>
    public int MaxTotalOutputSeconds { get; set; } = 0;

    /// <summary>
    /// Saniye basi input video kredi maliyeti. 0 ise input kredi yok demektir
    /// (Grok modelleri gibi). Gemini Omni modellerinde pozitif.
    /// </summary>
    public float InputVideoCreditsPerSecond { get; set; } = 0;

    /// <summary>
    /// Saniye basi <i>deneme</i> input video kredi maliyeti. 0 ise
    /// <see cref="InputVideoCreditsPerSecond"/> kullanilir; o da 0 ise input
    /// kredisi eklenmez.
    /// </summary>
    public float TestInputVideoCreditsPerSecond { get; set; } = 0;

    /// <summary>
    /// Kredi hesabinda input videonun kac saniyesi faturalanir (tavan).
    /// 0 ise tavan uygulanmaz.
    /// </summary>
    public int MaxBilledInputVideoSeconds { get; set; } = 0;

    /// <summary>
    /// Cikti saniyesi basina tahmini calistirma suresi.
    /// 0 ise <see cref="EstimatedGenerationTimeSeconds"/> mutlak olarak kullanilir (Grok kalibi).
    /// </summary>
    public int EstimatedSecondsPerVideoSecond { get; set; } = 0;

    /// <summary>
    /// Cikti suresi input video suresine esit mi? True ise
    /// <see cref="ResolveOutputSeconds"/> istenen sure yerine input video suresini kullanir.
    /// </summary>
    public bool OutputMatchesInputVideo { get; set; } = false;

    /// <summary>
    /// Istenen sureye ya da (<see cref="OutputMatchesInputVideo"/> ise) input video
    /// suresine gore cikti suresini bulur.
    /// </summary>
    public int ResolveOutputSeconds(int requested, double inputVideoSeconds)
    {
        // When the output does not follow the input video, only the requested duration is clamped
        // to the model window.
        if (!OutputMatchesInputVideo)
        {
            return ResolveDurationSeconds(requested);
        }
        // The tolerance is subtracted before rounding up, so a tiny overshoot does not add a
        // second: 8.03 s gives ceil(7.98) = 8, while 8.2 s gives 9. Short inputs are raised to the
        // minimum, e.g. 2.0 s becomes 3 on the Edit models.
        return ResolveDurationSeconds((int)Math.Ceiling(inputVideoSeconds - DurationToleranceSeconds));
    }

    /// <summary>
    /// İstenen süreyi bu modelin min/max penceresine sıkıştırır.
    /// Ör. MinDurationSeconds=3 iken istenen 2 sn -> 3 sn olur.
    /// </summary>
    public int ResolveDurationSeconds(int requested)
    {
        // A bound of 0 disables that side. Min is applied before max, so max wins if both bite. On
        // Extend (3..10), 12 gives 10 and -4 gives 3.
        var d = requested;
        if (MinDurationSeconds > 0 && d < MinDurationSeconds)
        {
            d = MinDurationSeconds;
        }
        if (MaxDurationSeconds > 0 && d > MaxDurationSeconds)
        {
            d = MaxDurationSeconds;
        }
        return d;
    }

    /// <summary>
    /// Pozitif <see cref="CreditsPerSecond"/> varsa <c>ceil(cps * ciktiSn)</c> hesaplar;
    /// sifirsa sabit <see cref="RequiredCredits"/> dondurur. <paramref name="seconds"/>
    /// 0 veya negatifse -1 doner; aksi halde min/max penceresine sikistirilir.
    /// <paramref name="isTestRequest"/> true ise (deneme modu)
    /// <see cref="TestCreditsPerSecond"/> /
    /// <see cref="RequiredTestCredits"/> kullanilir; hesaplanan deger 1'den az ise 1 olur.
    /// </summary>
    public float GetRequiredCredits(int seconds, bool isTestRequest)
    {
        // Fixed-cost models are checked first, so they return their flat price even for zero or
        // negative seconds; -1 only comes from per-second models. Grok gives 60, or 30 in test
        // mode.
        if (CreditsPerSecond <= 0f)
        {
            return isTestRequest ? RequiredTestCredits : RequiredCredits;
        }

        if (seconds <= 0)
        {
            // -1 = gecersiz sure
            return -1f;
        }

        // The test rate falls back to the normal rate when it is not set.
        var creditsPerSecond = isTestRequest && TestCreditsPerSecond > 0f
            ? TestCreditsPerSecond
            : CreditsPerSecond;

        // Seconds are clamped before multiplying and the product is rounded up. Extend 1080p test
        // at 5 s is 9.5 × 5 = 47.5, giving 48. Extend 720p at 12 s bills 10 s, giving 130.
        var raw = (float)Math.Ceiling(creditsPerSecond * ResolveDurationSeconds(seconds));
        // Any per-second run costs at least one credit.
        return raw < 1f ? 1f : raw;
    }

    /// <summary>
    /// Cikti kredisine faturalanan input saniyesi kadar input video kredisi ekler.
    /// <see cref="InputVideoCreditsPerSecond"/> 0 ise output-only maliyet dondurur.
    /// </summary>
    public float GetRequiredCredits(int seconds, bool isTestRequest, double inputVideoSeconds)
    {
        var total = GetRequiredCredits(seconds, isTestRequest);
        // The -1 invalid-duration marker passes through unchanged, and models with no input rate
        // keep the output-only price.
        if (total < 0f || InputVideoCreditsPerSecond <= 0f)
        {
            return total;
        }

        // Input suresi yukari yuvarlanir; bilinmiyorsa tavan kadar faturalanir.
        var billedInputSec = inputVideoSeconds > 0
            ? Math.Ceiling(inputVideoSeconds)
            : MaxBilledInputVideoSeconds;
        // An unknown input length (0 or less) bills the full cap, or nothing when no cap is set. A
        // known length is rounded up and then capped: 7.3 s becomes 8, and 14 s on Extend becomes
        // 10.
        if (MaxBilledInputVideoSeconds > 0 && billedInputSec > MaxBilledInputVideoSeconds)
        {
            billedInputSec = MaxBilledInputVideoSeconds;
        }
        // The test input rate falls back to the normal input rate when unset.
        var inputCps = isTestRequest && TestInputVideoCreditsPerSecond > 0f
            ? TestInputVideoCreditsPerSecond
            : InputVideoCreditsPerSecond;

        // The output part is recomputed unrounded rather than reusing total, so the sum is rounded
        // once. Extend 720p test at 5 s with 3 s of input is 6.5×5 + 0.8×3 = 34.9, giving 35, not
        // 33 + 3 = 36. Normal 720p at 8 s with 8 s of input is 104 + 12.8, giving 117.
        var withInput = (float)Math.Ceiling(
            ((isTestRequest && TestCreditsPerSecond > 0f
                ? TestCreditsPerSecond
                : CreditsPerSecond) * ResolveDurationSeconds(seconds))
            + inputCps * (float)billedInputSec);
        // The same one-credit floor as the output-only price.
        return withInput < 1f ? 1f : withInput;
    }

    /// <summary>
    /// Tahmini sure; pozitif <see cref="EstimatedSecondsPerVideoSecond"/> varsa
    /// oranli hesaplar, yoksa mutlak deger.
    /// </summary>
    public int GetEstimatedGenerationTimeSeconds(int seconds)
    {
        // Without a per-second rate the flat estimate is returned and seconds is ignored, so Grok
        // always gives 35.
        if (EstimatedSecondsPerVideoSecond <= 0)
        {
            return EstimatedGenerationTimeSeconds;
        }
        // Non-positive seconds become 5 before the window is applied. Gemini at 20 per second
        // gives 100 s; 12 s on Extend clamps to 10, giving 200 s.
        return EstimatedSecondsPerVideoSecond * ResolveDurationSeconds(seconds <= 0 ? 5 : seconds);
    }

    /// <summary>
    /// Grok's 60/30 credits, 35 s estimate and 40 MB limit equal the VideoToAiVideoDtoModel
    /// constants the run request falls back to, so keep them in step.
    /// </summary>
    public static readonly VideoToAiVideoModel Grok = new VideoToAiVideoModel
    {
        Type = VideoToAiVideoModelType.Grok,
        Name = "Grok Imagine Video",
        RequiredCredits = 60,
        RequiredTestCredits = 30,
        EstimatedGenerationTimeSeconds = 35,
        MaxInputVideoSeconds = 9,
        MaxInputVideoBytes = 41943040 // 40 MB
    };

    /// <summary>
    /// Gemini Omni 1.2 Flash (extend) - 720p.
    /// </summary>
    public static readonly VideoToAiVideoModel GeminiOmniExtend_720p = new()
    {
        Type = VideoToAiVideoModelType.GeminiOmniExtend,
        Quality = VideoToAiVideoQuality.Res720p,
        HasQualityTiers = true,
        Name = "Gemini Omni 1.2 Flash Extend 720p",
        IsOperatorSelectable = false,
        CreditsPerSecond = 13f,
        TestCreditsPerSecond = 6.5f,
        MinDurationSeconds = 3,
        MaxDurationSeconds = 10,
        MaxInputVideoSeconds = 15,
        MaxInputVideoBytes = 200 * 1024 * 1024L,
        MaxTotalOutputSeconds = 30,
        InputVideoCreditsPerSecond = 1.6f,
        TestInputVideoCreditsPerSecond = 0.8f,
        MaxBilledInputVideoSeconds = 10,
        RequiredCredits = 104f,
        RequiredTestCredits = 52f,
        EstimatedSecondsPerVideoSecond = 20,
        EstimatedGenerationTimeSeconds = 160
    };

    /// <summary>
    /// Gemini Omni 1.2 Flash (extend) - 1080p.
    /// </summary>
    public static readonly VideoToAiVideoModel GeminiOmniExtend_1080p = new()
    {
        Type = VideoToAiVideoModelType.GeminiOmniExtend,
        Quality = VideoToAiVideoQuality.Res1080p,
        HasQualityTiers = true,
        Name = "Gemini Omni 1.2 Flash Extend 1080p",
        IsOperatorSelectable = false,
        CreditsPerSecond = 19f,
        TestCreditsPerSecond = 9.5f,
        MinDurationSeconds = 3,
        MaxDurationSeconds = 10,
        MaxInputVideoSeconds = 15,
        MaxInputVideoBytes = 200 * 1024 * 1024L,
        MaxTotalOutputSeconds = 30,
        InputVideoCreditsPerSecond = 1.6f,
        TestInputVideoCreditsPerSecond = 0.8f,
        MaxBilledInputVideoSeconds = 10,
        RequiredCredits = 152f,
        RequiredTestCredits = 76f,
        EstimatedSecondsPerVideoSecond = 20,
        EstimatedGenerationTimeSeconds = 160
    };

    /// <summary>
    /// Gemini Omni Edit (720p): cikti input ile ayni surede.
    /// </summary>
    public static readonly VideoToAiVideoModel GeminiOmniEdit_720p = new()
    {
        Type = VideoToAiVideoModelType.GeminiOmniEdit,
        Quality = VideoToAiVideoQuality.Res720p,
        HasQualityTiers = true,
        Name = "Gemini Omni 1.2 Flash Edit 720p",
        IsOperatorSelectable = false,
        OutputMatchesInputVideo = true,
        CreditsPerSecond = 13f,
        TestCreditsPerSecond = 6.5f,
        MinDurationSeconds = 3,
        MaxDurationSeconds = 15,
        MaxInputVideoSeconds = 15,
        MaxInputVideoBytes = 200 * 1024 * 1024L,
        InputVideoCreditsPerSecond = 1.6f,
        TestInputVideoCreditsPerSecond = 0.8f,
        MaxBilledInputVideoSeconds = 15,
        RequiredCredits = 117f,
        RequiredTestCredits = 59f,
        EstimatedSecondsPerVideoSecond = 20,
        EstimatedGenerationTimeSeconds = 160
    };

    /// <summary>
    /// Gemini Omni Edit (1080p): cikti input ile ayni surede.
    /// </summary>
    public static readonly VideoToAiVideoModel GeminiOmniEdit_1080p = new()
    {
        Type = VideoToAiVideoModelType.GeminiOmniEdit,
        Quality = VideoToAiVideoQuality.Res1080p,
        HasQualityTiers = true,
        Name = "Gemini Omni 1.2 Flash Edit 1080p",
        IsOperatorSelectable = false,
        OutputMatchesInputVideo = true,
        CreditsPerSecond = 19f,
        TestCreditsPerSecond = 9.5f,
        MinDurationSeconds = 3,
        MaxDurationSeconds = 15,
        MaxInputVideoSeconds = 15,
        MaxInputVideoBytes = 200 * 1024 * 1024L,
        InputVideoCreditsPerSecond = 1.6f,
        TestInputVideoCreditsPerSecond = 0.8f,
        MaxBilledInputVideoSeconds = 15,
        RequiredCredits = 165f,
        RequiredTestCredits = 83f,
        EstimatedSecondsPerVideoSecond = 20,
        EstimatedGenerationTimeSeconds = 160
    };

    /// <summary>
    /// Katalogdaki modellerin sabit listesi.
    /// </summary>
    public static readonly VideoToAiVideoModel[] All = new[]
    {
        Grok,
        GeminiOmniExtend_720p,
        GeminiOmniEdit_720p
    };

    /// <summary>
    /// Tip + kalite ikilisine gore modeli dondurur; bilinmeyen tip icin Grok.
    /// </summary>
    public static VideoToAiVideoModel GetVideoToAiVideoModel(VideoToAiVideoModelType type, VideoToAiVideoQuality quality)
    {
        // Only Res1080p picks the 1080p variant; Default and any other quality give 720p. Every
        // other type, Grok included, returns Grok and ignores quality, so the result is never
        // null.
        switch (type)
        {
            case VideoToAiVideoModelType.GeminiOmniExtend:
                return quality == VideoToAiVideoQuality.Res1080p
                    ? GeminiOmniExtend_1080p
                    : GeminiOmniExtend_720p;
            case VideoToAiVideoModelType.GeminiOmniEdit:
                return quality == VideoToAiVideoQuality.Res1080p
                    ? GeminiOmniEdit_1080p
                    : GeminiOmniEdit_720p;
            default:
                return Grok;
        }
    }

    /// <summary>
    /// <paramref name="type"/> ile <see cref="VideoToAiVideoQuality.Default"/> kombinasyonu icin kisayol.
    /// </summary>
    public static VideoToAiVideoModel GetVideoToAiVideoModel(VideoToAiVideoModelType type)
        => GetVideoToAiVideoModel(type, VideoToAiVideoQuality.Default);

    /// <summary>
    /// Bir model tipi icin destekli kalite tierleri listesi.
    /// </summary>
    public static VideoToAiVideoQuality[] GetAvailableQualities(VideoToAiVideoModelType type)
    {
        // Grok and unknown types get an empty array. Gemini types get a new two-item array on each
        // call.
        switch (type)
        {
            case VideoToAiVideoModelType.GeminiOmniExtend:
            case VideoToAiVideoModelType.GeminiOmniEdit:
                return new[] { VideoToAiVideoQuality.Res720p, VideoToAiVideoQuality.Res1080p };
            default:
                return Array.Empty<VideoToAiVideoQuality>();
        }
    }

    /// <summary>
    /// <see cref="All"/> listesinden operator tarafindan secilebilen modelleri dondurur.
    /// </summary>
    public static VideoToAiVideoModel[] GetOperatorSelectableModels()
        => Array.FindAll(All, m => m.IsOperatorSelectable);

    /// <summary>
    /// False ise model <see cref="GetOperatorSelectableModels"/> listesine girmez.
    /// Default true.
    /// </summary>
    public bool IsOperatorSelectable { get; set; } = true;
}
