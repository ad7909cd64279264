namespace GalriVio.AiMotionVideoLibrary.Core.Models;

/// <summary>
/// Catalogue of generation models. The static instances are shared and their properties are
/// settable, so writing to one returned by GetAiMotionModel changes it for every later caller.
/// </summary>
public class AiMotionModel
{
    /// <summary>
    /// Fixed lengths of 6 or 10 seconds. A 10 s request costs 6 × 10 = 60 credits and is estimated
    /// at 13 × 10 = 130 s; 36 is the 6 s price.
    /// </summary>
    public static readonly AiMotionModel Hailuo = new AiMotionModel
    {
        Type = AiMotionModelType.Hailuo,
        Quality = AiMotionQuality.Res768p,
        HasQualityTiers = true,
        Name = "Hailuo 2.3 Fast 768p",
        CreditsPerSecond = 6f,
        TestCreditsPerSecond = 3f,
        MinDurationSeconds = 6,
        MaxDurationSeconds = 10,
        AllowedDurationSeconds = new[] { 6, 10 },
        RequiredCredits = 36f,
        RequiredTestCredits = 18f,
        EstimatedSecondsPerVideoSecond = 13,
        EstimatedGenerationTimeSeconds = 6 * 13    // 78s, from 10s video estimation
    };

    /// <summary>
    /// Not listed in All; GetAiMotionModel returns it for Hailuo at Res1080p. Its single allowed
    /// length means any request resolves to 6 s and 60 credits.
    /// </summary>
    public static readonly AiMotionModel Hailuo1080p = new AiMotionModel
    {
        Type = AiMotionModelType.Hailuo,
        Quality = AiMotionQuality.Res1080p,
        HasQualityTiers = true,
        Name = "Hailuo 2.3 Fast 1080p",
        CreditsPerSecond = 10f,
        TestCreditsPerSecond = 5f,
        MinDurationSeconds = 6,
        MaxDurationSeconds = 6,
        AllowedDurationSeconds = new[] { 6 },
        RequiredCredits = 60f,
        RequiredTestCredits = 30f,
        EstimatedSecondsPerVideoSecond = 14,
        EstimatedGenerationTimeSeconds = 6 * 14    // from 10s video estimation
    };

    /// <summary>
    /// The only model here with SupportsAudio. With audio the per-second rate doubles, so 10 s
    /// costs 13 × 10 × 2 = 260. The test rate gives 6.5 × 5 = 32.5, rounded up to 33.
    /// </summary>
    public static readonly AiMotionModel Kling = new AiMotionModel
    {
        Type = AiMotionModelType.Kling,
        Name = "Kling 2.6",
        CreditsPerSecond = 13f,
        TestCreditsPerSecond = 6.5f,
        SupportsAudio = true,
        AudioCreditMultiplier = 2f,
        MinDurationSeconds = 5,
        MaxDurationSeconds = 10,
        AllowedDurationSeconds = new[] { 5, 10 },
        RequiredCredits = 65f,
        RequiredTestCredits = 33f,
        EstimatedSecondsPerVideoSecond = 34,
        EstimatedGenerationTimeSeconds = 5 * 34    // 170s, from 10s video estimation
    };

    /// <summary>
    /// No AllowedDurationSeconds, so any whole length from 1 to 15 is priced: 7 s costs 63.
    /// EstimatedSecondsPerVideoSecond 0 makes the fixed 60 s estimate apply to every length.
    /// </summary>
    public static readonly AiMotionModel Grok = new AiMotionModel
    {
        Type = AiMotionModelType.Grok,
        Name = "Grok Imagine Video",
        RequiredCredits = 40f,
        RequiredTestCredits = 20f,
        CreditsPerSecond = 9f,
        TestCreditsPerSecond = 4.5f,
        MinDurationSeconds = 1,
        MaxDurationSeconds = 15,
        EstimatedSecondsPerVideoSecond = 0,
        EstimatedGenerationTimeSeconds = 60,    // from test
    };

    /// <summary>
    /// No allowed-length list, so any 4 to 10 s output is priced: 6 s costs 28 × 6 = 168.
    /// RequiresReferenceVideo also makes it ExcludedFromFailover.
    /// </summary>
    public static readonly AiMotionModel Genjutsu480p = new AiMotionModel
    {
        Type = AiMotionModelType.Genjutsu,
        Quality = AiMotionQuality.Res480p,
        HasQualityTiers = true,
        Name = "Genjutsu Motion Transfer 480p",
        RequiresReferenceVideo = true,
        IsOperatorSelectable = true,
        CreditsPerSecond = 28f,
        TestCreditsPerSecond = 14f,
        MinDurationSeconds = 4,
        MaxDurationSeconds = 10,
        EstimatedSecondsPerVideoSecond = 36,
        RequiredCredits = 168f,
        RequiredTestCredits = 84f,
        EstimatedGenerationTimeSeconds = 6 * 36  // 216s, ~36 sec per output-sec at 480p
    };

    /// <summary>
    /// Not in All; GetAiMotionModel returns it only for Genjutsu with Res720p.
    /// </summary>
    public static readonly AiMotionModel Genjutsu720p = new AiMotionModel
    {
        Type = AiMotionModelType.Genjutsu,
        Quality = AiMotionQuality.Res720p,
        HasQualityTiers = true,
        Name = "Genjutsu Motion Transfer 720p",
        RequiresReferenceVideo = true,
        IsOperatorSelectable = true,
        CreditsPerSecond = 62f,
        TestCreditsPerSecond = 31f,
        MinDurationSeconds = 4,
        MaxDurationSeconds = 10,
        EstimatedSecondsPerVideoSecond = 40,
        RequiredCredits = 372f,
        RequiredTestCredits = 186f,
        EstimatedGenerationTimeSeconds = 6 * 40  // 240s, ~40 sec per output-sec at 720p
    };

    /// <summary>
    /// Input videos are priced with the VideoInput rates in GetRequiredCreditsWithVideoInputs.
    /// Because EstimatedSecondsPerVideoSecond is 30, the fixed 500 s is not used there: 10 s
    /// estimates 300 s.
    /// </summary>
    public static readonly AiMotionModel Kling4_720p = new AiMotionModel
    {
        Type = AiMotionModelType.Kling4,
        Quality = AiMotionQuality.Res720p,
        HasQualityTiers = true,
        Name = "Kling 4.0 720p",
        IsOperatorSelectable = true,
        SupportsKeyframes = true,
        SupportsReferenceImages = true,
        SupportsReferenceVideos = true,
        MaxTotalImages = 10,
        MinReferenceVideoSeconds = 3,
        MaxReferenceVideoSeconds = 30,
        CreditsPerSecond = 28f,
        TestCreditsPerSecond = 14f,
        VideoInputCreditsPerSecond = 17f,
        VideoInputTestCreditsPerSecond = 8.5f,
        MinDurationSeconds = 3,
        MaxDurationSeconds = 10,
        RequiredCredits = 140f,
        RequiredTestCredits = 70f,
        EstimatedSecondsPerVideoSecond = 30,
        EstimatedGenerationTimeSeconds = 500
    };

    public static readonly AiMotionModel Kling4_1080p = new AiMotionModel
    {
        Type = AiMotionModelType.Kling4,
        Quality = AiMotionQuality.Res1080p,
        HasQualityTiers = true,
        Name = "Kling 4.0 1080p",
        IsOperatorSelectable = true,
        SupportsKeyframes = true,
        SupportsReferenceImages = true,
        SupportsReferenceVideos = true,
        MaxTotalImages = 10,
        MinReferenceVideoSeconds = 3,
        MaxReferenceVideoSeconds = 30,
        CreditsPerSecond = 42f,
        TestCreditsPerSecond = 21f,
        VideoInputCreditsPerSecond = 26f,
        VideoInputTestCreditsPerSecond = 13f,
        MinDurationSeconds = 3,
        MaxDurationSeconds = 10,
        RequiredCredits = 210f,
        RequiredTestCredits = 105f,
        EstimatedSecondsPerVideoSecond = 30,
        EstimatedGenerationTimeSeconds = 500
    };

    /// <summary>
    /// The Wan3 tiers share lengths of 2 to 10 s. Only the 720p tier is in All; the 480p and 1080p
    /// tiers come through GetAiMotionModel.
    /// </summary>
    public static readonly AiMotionModel Wan3_480p = new AiMotionModel
    {
        Type = AiMotionModelType.Wan3,
        Quality = AiMotionQuality.Res480p,
        HasQualityTiers = true,
        Name = "Wan 3.0 480p",
        IsOperatorSelectable = true,
        CreditsPerSecond = 16f,
        TestCreditsPerSecond = 8f,
        MinDurationSeconds = 2,
        MaxDurationSeconds = 10,
        RequiredCredits = 80f,
        RequiredTestCredits = 40f,
        EstimatedSecondsPerVideoSecond = 35,
        EstimatedGenerationTimeSeconds = 5 * 35    // 175s (~2.9m), ~35 GPU-sec per output-sec at 480p
    };

    public static readonly AiMotionModel Wan3_720p = new AiMotionModel
    {
        Type = AiMotionModelType.Wan3,
        Quality = AiMotionQuality.Res720p,
        HasQualityTiers = true,
        Name = "Wan 3.0 720p",
        IsOperatorSelectable = true,
        CreditsPerSecond = 32f,
        TestCreditsPerSecond = 16f,
        MinDurationSeconds = 2,
        MaxDurationSeconds = 10,
        RequiredCredits = 160f,
        RequiredTestCredits = 80f,
        EstimatedSecondsPerVideoSecond = 35,
        EstimatedGenerationTimeSeconds = 5 * 35    // 175s (~2.9m), ~35 GPU-sec per output-sec at 720p
    };

    /// <summary>
    /// The test rate gives 31.5 × 5 = 157.5, rounded up to 158, which matches RequiredTestCredits.
    /// </summary>
    public static readonly AiMotionModel Wan3_1080p = new AiMotionModel
    {
        Type = AiMotionModelType.Wan3,
        Quality = AiMotionQuality.Res1080p,
        HasQualityTiers = true,
        Name = "Wan 3.0 1080p",
        IsOperatorSelectable = true,
        CreditsPerSecond = 63f,
        TestCreditsPerSecond = 31.5f,
        MinDurationSeconds = 2,
        MaxDurationSeconds = 10,
        RequiredCredits = 315f,
        RequiredTestCredits = 158f,
        EstimatedSecondsPerVideoSecond = 65,
        EstimatedGenerationTimeSeconds = 5 * 65    // 325s (~5.4m), ~65 GPU-sec per output-sec at 1080p
    };

    /// <summary>
    /// The reference-video cap drops from 3 to 1 at 11 s of output (GetMaxReferenceVideos).
    /// IsOperatorSelectable false keeps it out of GetOperatorSelectableModels even though it is in
    /// All. Price: 8 s × 13 = 104.
    /// </summary>
    public static readonly AiMotionModel GeminiOmni_720p = new AiMotionModel
    {
        Type = AiMotionModelType.GeminiOmni,
        Quality = AiMotionQuality.Res720p,
        HasQualityTiers = true,
        Name = "Gemini Omni 1.2 Flash 720p",
        IsOperatorSelectable = false,
        SupportsKeyframes = true,
        SupportsReferenceImages = true,
        SupportsReferenceVideos = true,
        MaxReferenceVideos = 3,               // up to 3 reference videos for outputs <= 10s
        MaxReferenceVideosLongOutput = 1,     // only 1 reference video for outputs >= 11s
        LongOutputFromSeconds = 11,
        MaxReferenceVideoSeconds = 3,         // per reference video cap on input length
        SupportsAspectRatio = true,
        MaxMiddleFrames = 0,                  // mid frames unsupported, end frame only + image refs
        MaxReferenceImages = 6,
        MaxTotalImages = 8,
        MaxDurationWithEndFrameSeconds = 10,  // end-frame conditioning capped at 10s
        CreditsPerSecond = 13f,
        TestCreditsPerSecond = 6.5f,
        MinDurationSeconds = 3,
        MaxDurationSeconds = 15,
        RequiredCredits = 104f,
        RequiredTestCredits = 52f,
        EstimatedSecondsPerVideoSecond = 20,
        EstimatedGenerationTimeSeconds = 160
    };

    /// <summary>
    /// Same limits as the 720p variant; only the rates differ: 8 s × 19 = 152.
    /// </summary>
    public static readonly AiMotionModel GeminiOmni_1080p = new AiMotionModel
    {
        Type = AiMotionModelType.GeminiOmni,
        Quality = AiMotionQuality.Res1080p,
        HasQualityTiers = true,
        Name = "Gemini Omni 1.2 Flash 1080p",
        IsOperatorSelectable = false,
        SupportsKeyframes = true,
        SupportsReferenceImages = true,
        SupportsReferenceVideos = true,
        MaxReferenceVideos = 3,
        MaxReferenceVideosLongOutput = 1,
        LongOutputFromSeconds = 11,
        MaxReferenceVideoSeconds = 3,
        SupportsAspectRatio = true,
        MaxMiddleFrames = 0,
        MaxReferenceImages = 6,
        MaxTotalImages = 8,
        MaxDurationWithEndFrameSeconds = 10,
        CreditsPerSecond = 19f,               // 1080p costs roughly 50% more than 720p
        TestCreditsPerSecond = 9.5f,
        MinDurationSeconds = 3,
        MaxDurationSeconds = 15,
        RequiredCredits = 152f,
        RequiredTestCredits = 76f,
        EstimatedSecondsPerVideoSecond = 20,
        EstimatedGenerationTimeSeconds = 160
    };

    /// <summary>
    /// Holds the base variant of each type. The other tier variants are absent, so
    /// GetOperatorSelectableModels never returns them.
    /// </summary>
    public static readonly AiMotionModel[] All =
    {
        Hailuo,
        Kling,
        Grok,
        Genjutsu480p,
        Kling4_720p,
        Wan3_720p,
        GeminiOmni_720p
    };

    public AiMotionModelType Type { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// GetRequiredCredits returns this flat price only when CreditsPerSecond is not positive; every
    /// model here sets a positive rate.
    /// </summary>
    public float RequiredCredits { get; set; }
    public float RequiredTestCredits { get; set; }
    /// <summary>
    /// Defaults to 10 for models that leave it unset. ClampSeconds applies it after the minimum, so
    /// it wins if set below MinDurationSeconds.
    /// </summary>
    public int MaxDurationSeconds { get; set; } = 10;
    /// <summary>
    /// 0 means ClampSeconds applies no lower bound.
    /// </summary>
    public int MinDurationSeconds { get; set; }
    /// <summary>
    /// GetEstimatedGenerationTimeSeconds reads this only when EstimatedSecondsPerVideoSecond is 0,
    /// as for Grok.
    /// </summary>
    public int EstimatedGenerationTimeSeconds { get; set; }
    public bool RequiresReferenceVideo { get; set; }

    public bool SupportsKeyframes { get; set; }
    public bool SupportsReferenceImages { get; set; }
    public bool SupportsReferenceVideos { get; set; }
    public int MaxTotalImages { get; set; }
    public int? MaxMiddleFrames { get; set; }
    public int? MaxReferenceImages { get; set; }
    public int? MaxDurationWithEndFrameSeconds { get; set; }
    public int MinReferenceVideoSeconds { get; set; }
    public int MaxReferenceVideoSeconds { get; set; }
    public int? MaxReferenceVideos { get; set; }
    public int? MaxReferenceVideosLongOutput { get; set; }
    public int? LongOutputFromSeconds { get; set; }
    public bool SupportsAspectRatio { get; set; }
    /// <summary>
    /// At zero, GetRequiredCreditsWithVideoInputs falls back to plain output pricing. Only the
    /// Kling 4.0 variants set it.
    /// </summary>
    public float VideoInputCreditsPerSecond { get; set; }
    public float VideoInputTestCreditsPerSecond { get; set; }
    /// <summary>
    /// Defaults to 1, so unset models price audio like silent output. A non-positive value is also
    /// treated as 1.
    /// </summary>
    public float AudioCreditMultiplier { get; set; } = 1f;

    /// <summary>
    /// Reference videos allowed for the given output length - the long-output cap applies
    /// from LongOutputFromSeconds on, when set.
    /// </summary>
    public int? GetMaxReferenceVideos(int outputSeconds)
    {
        // All three conditions must hold. If LongOutputFromSeconds or the long cap is unset, the
        // normal cap applies at any length. For Gemini Omni, 10 s gives 3 and 11 s gives 1.
        if (LongOutputFromSeconds.HasValue && outputSeconds >= LongOutputFromSeconds.Value && MaxReferenceVideosLongOutput.HasValue)
        {
            return MaxReferenceVideosLongOutput.Value;
        }
        // Null when the model sets no cap.
        return MaxReferenceVideos;
    }

    /// <summary>
    /// True when this model is a candidate in the generative-image source's AI model picker.
    /// </summary>
    public bool IsOperatorSelectable { get; set; } = true;

    // NB: this is for excluding models for failover (model disabled or not available)
    // now it is derived from a number of supported features
    public bool ExcludedFromFailover => RequiresReferenceVideo || SupportsKeyframes || SupportsReferenceImages || SupportsReferenceVideos;

    /// <summary>
    /// Picks the matching model variant for an umbrella Model Type and the caller's chosen tier.
    /// Models without tiers ignore the quality argument. Genjutsu is exposed as [480p and 720p].
    /// </summary>
    public static AiMotionModel GetAiMotionModel(AiMotionModelType type, AiMotionQuality quality)
    {
        // Every type maps to a non-null shared instance; types not matched by a case fall through
        // to Hailuo.
        switch (type)
        {
            case AiMotionModelType.Kling4:
                return quality == AiMotionQuality.Res1080p ? Kling4_1080p : Kling4_720p;
            // Any quality other than Res1080p or Res480p, Default included, gives 720p.
            case AiMotionModelType.Wan3:
                if (quality == AiMotionQuality.Res1080p)
                {
                    return Wan3_1080p;
                }
                return quality == AiMotionQuality.Res480p ? Wan3_480p : Wan3_720p;
            case AiMotionModelType.GeminiOmni:
                return quality == AiMotionQuality.Res1080p ? GeminiOmni_1080p : GeminiOmni_720p;
            case AiMotionModelType.Kling:
                return Kling;
            case AiMotionModelType.Grok:
                return Grok;
            case AiMotionModelType.Genjutsu:
                // Any quality but Res720p gives 480p.
                return quality == AiMotionQuality.Res720p ? Genjutsu720p : Genjutsu480p;
            default:
                // Hailuo and any unlisted type land here; any quality but Res1080p gives 768p.
                return quality == AiMotionQuality.Res1080p ? Hailuo1080p : Hailuo;
        }
    }

    public static AiMotionModel GetAiMotionModel(AiMotionModelType type)
    {
        return GetAiMotionModel(type, AiMotionQuality.Default);
    }

    /// <summary>
    /// Models from All that can be picked by an operator.
    /// </summary>
    public static AiMotionModel[] GetOperatorSelectableModels()
    {
        // Builds a new array on each call, in All order. With the current flags it holds every
        // entry of All except GeminiOmni_720p.
        List<AiMotionModel> models = new List<AiMotionModel>();
        foreach (AiMotionModel model in All)
        {
            if (model.IsOperatorSelectable)
            {
                models.Add(model);
            }
        }
        return models.ToArray();
    }

    public bool HasQualityTiers { get; set; }

    public AiMotionQuality Quality { get; set; }

    /// <summary>
    /// Choices the model picker may offer for the given Model Type. Empty means the
    /// type is routed directly from Type alone (Kling, Grok).
    /// </summary>
    public static AiMotionQuality[] GetAvailableQualities(AiMotionModelType type)
    {
        // Tiers are listed from low to high. A new array is returned on each call, so callers may
        // modify it.
        if (type == AiMotionModelType.Genjutsu)
        {
            return new[] { AiMotionQuality.Res480p, AiMotionQuality.Res720p };
        }
        if (type == AiMotionModelType.Wan3)
        {
            return new[] { AiMotionQuality.Res480p, AiMotionQuality.Res720p, AiMotionQuality.Res1080p };
        }
        if (type == AiMotionModelType.Kling4 || type == AiMotionModelType.GeminiOmni)
        {
            return new[] { AiMotionQuality.Res720p, AiMotionQuality.Res1080p };
        }
        if (type == AiMotionModelType.Hailuo)
        {
            return new[] { AiMotionQuality.Res768p, AiMotionQuality.Res1080p };
        }
        // Kling, Grok and any other type offer no tier choice.
        return new AiMotionQuality[0];
    }

    public bool SupportsAudio { get; set; }

    /// <summary>
    /// Seconds selectable for this model. Empty means any length within the min/max bounds.
    /// </summary>
    public int[] AllowedDurationSeconds { get; set; }

    /// <summary>
    /// The number of seconds needed to generate 1 second of video (e.g. 13)
    /// </summary>
    public int EstimatedSecondsPerVideoSecond { get; set; }

    /// <summary>
    /// How many credits are required per second of video (e.g. 6x or 10x) - for different qualities (like Hailuo)
    /// </summary>
    public float CreditsPerSecond { get; set; }

    /// <summary>
    /// How many credits are required per second of video (e.g. 6x or 10x) - for different qualities (like Hailuo), testing only
    /// </summary>
    public float TestCreditsPerSecond { get; set; }

    /// <summary>
    /// Snaps a requested seconds value to a model's selectable length that generates the
    /// furthest into the user's request: the largest allowed duration at or below the
    /// request. Asking for 7 seconds of a 5-or-10 model generates 5; asking for 37 of a
    /// 1-to-15 model generates 15. Anything below the smallest allowed duration generates
    /// that smallest allowed duration.
    /// </summary>
    public int ResolveDurationSeconds(int requested)
    {
        // Clamping runs before snapping, so a request outside the bounds is pulled in first: 3 on
        // Hailuo 1080p becomes 6, and 37 on Grok becomes 15.
        int seconds = ClampSeconds(requested);
        // With no list, the clamped value is returned unchanged.
        if (AllowedDurationSeconds == null || AllowedDurationSeconds.Length == 0)
        {
            return seconds;
        }

        // 0 works as "none found" because allowed lengths are positive.
        int bestAtOrBelow = 0;
        int smallestAllowed = int.MaxValue;
        foreach (int allowed in AllowedDurationSeconds)
        {
            if (allowed < smallestAllowed)
            {
                smallestAllowed = allowed;
            }
            if (allowed <= seconds && allowed > bestAtOrBelow)
            {
                bestAtOrBelow = allowed;
            }
        }

        // If no allowed length is at or below the clamped value, the shortest allowed length is
        // used: 7 on Kling gives 5.
        return bestAtOrBelow > 0 ? bestAtOrBelow : smallestAllowed;
    }

    private int ClampSeconds(int seconds)
    {
        int value = seconds;
        // Values are raised to the minimum only when one is set. With a minimum of 0, negative
        // values pass through.
        if (MinDurationSeconds > 0 && value < MinDurationSeconds)
        {
            value = MinDurationSeconds;
        }
        // Checked after the minimum, so the maximum wins if the two conflict.
        if (value > MaxDurationSeconds)
        {
            value = MaxDurationSeconds;
        }
        return value;
    }

    /// <summary>
    /// Estimated generation time in seconds.
    /// For models with video length driven time estimation (like Hailuo).
    /// The video length * EstimatedSecondsPerVideoSecond = time of generation
    /// </summary>
    public int GetEstimatedGenerationTimeSeconds(int seconds)
    {
        int estimatedGenerationTimeSeconds = EstimatedGenerationTimeSeconds;

        // Per-second models ignore the fixed EstimatedGenerationTimeSeconds.
        if (EstimatedSecondsPerVideoSecond > 0)
        {
            // Zero or negative input is treated as 5 s before resolving. On Hailuo, 0 becomes 5,
            // resolves to 6, and estimates 78 s.
            int resolvedSeconds = ResolveDurationSeconds(seconds <= 0 ? 5 : seconds);
            estimatedGenerationTimeSeconds = EstimatedSecondsPerVideoSecond * resolvedSeconds;
        }

        return estimatedGenerationTimeSeconds;
    }

    /// <summary>
    /// The output duration to request for a reference video: the video length rounded
    /// up to a whole second (never below 1 second), clamped to the model's output
    /// duration bounds.
    /// </summary>
    public int GetBilledSecondsForReferenceVideo(double referenceVideoSeconds)
    {
        // A zero or negative length returns 0 without clamping, so the result can fall below
        // MinDurationSeconds.
        if (referenceVideoSeconds <= 0)
        {
            return 0;
        }

        // Rounds up: 4.2 s becomes 5. On Genjutsu, 2.3 s becomes 3 and the minimum lifts it to 4;
        // 12.5 s becomes 13 and is capped at 10.
        int seconds = (int)Math.Ceiling(referenceVideoSeconds);
        return ClampSeconds(seconds);
    }

    /// <summary>
    /// Calculates the required credits for this Ai Motion model and given seconds -
    /// for different models different formulas are used
    /// like; 6x or 10x credits per second of video
    /// or fixed price
    /// </summary>
    #region Required Credits
    public float GetRequiredCredits(int seconds, bool isTestRequest)
    {
        return GetRequiredCredits(seconds, isTestRequest, false);
    }

    /// <summary>
    /// As GetRequiredCredits, but when the request asks for audio (and the model supports
    /// it) the per-second rate is multiplied by AudioCreditMultiplier - audio outputs are
    /// priced higher.
    /// </summary>
    public float GetRequiredCredits(int seconds, bool isTestRequest, bool generateAudio)
    {
        // Flat-price models ignore both seconds and audio.
        if (CreditsPerSecond <= 0)
        {
            if (!isTestRequest)
            {
                return RequiredCredits;
            }
            else
            {
                return RequiredTestCredits;
            }
        }

        // -1 marks an invalid length. ResolvedDurationSeconds in the run request is always
        // positive, so that caller never gets it.
        if (seconds <= 0)
        {
            return -1f;
        }

        int resolvedSeconds = ResolveDurationSeconds(seconds);

        // A test request on a model without its own test rate pays the full rate.
        float perSecond = isTestRequest
            ? (TestCreditsPerSecond > 0 ? TestCreditsPerSecond : CreditsPerSecond)
            : CreditsPerSecond;

        // Audio raises the price only when the model supports it and a positive multiplier is set.
        float audioMultiplier = SupportsAudio && generateAudio && AudioCreditMultiplier > 0 ? AudioCreditMultiplier : 1f;
        float places = perSecond * resolvedSeconds * audioMultiplier;
        // Rounded up to whole credits with a floor of 1: 6.5 × 5 = 32.5 becomes 33.
        float value = (float)Math.Ceiling(places);
        return value < 1f ? 1f : value;
    }

    /// <summary>
    /// Kling 4.0 charges input videos on top of the output; one rate whichever the input
    /// is, priced from the output seconds plus the larger of the output seconds and the
    /// rounded-up input seconds. Without input videos or with VideoInputCreditsPerSecond = 0
    /// the plain GetRequiredCredits applies.
    /// </summary>
    public float GetRequiredCreditsWithVideoInputs(int seconds, bool isTestRequest, double inputVideosSeconds)
    {
        // This fallback calls the overload without the audio flag, so this method never prices
        // audio.
        if (inputVideosSeconds <= 0 || VideoInputCreditsPerSecond <= 0)
        {
            return GetRequiredCredits(seconds, isTestRequest);
        }

        // Same -1 invalid-length result as GetRequiredCredits.
        if (seconds <= 0)
        {
            return -1f;
        }

        int resolvedSeconds = ResolveDurationSeconds(seconds);
        // The total input length rounds up: 7.2 s becomes 8.
        int inputSeconds = (int)Math.Ceiling(inputVideosSeconds);
        // The input never counts for less than the output. A 5 s output with 3 s of input gives a
        // basis of 10; with 8 s of input it gives 13.
        int basisSeconds = resolvedSeconds + (inputSeconds > resolvedSeconds ? inputSeconds : resolvedSeconds);

        float perSecond = isTestRequest
            ? (VideoInputTestCreditsPerSecond > 0 ? VideoInputTestCreditsPerSecond : VideoInputCreditsPerSecond)
            : VideoInputCreditsPerSecond;
        // Only the video-input rate applies. At 720p, 13 × 17 = 221 credits; the test rate gives
        // 13 × 8.5 = 110.5, rounded up to 111.
        float places = perSecond * basisSeconds;
        float value = (float)Math.Ceiling(places);
        return value < 1f ? 1f : value;
    }
    #endregion
}
