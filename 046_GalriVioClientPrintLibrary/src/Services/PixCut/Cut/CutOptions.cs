namespace GalriVio.Client.PrintLibrary.Services.PixCut.Cut;

/// <summary>
/// Kesim yolu seçenekleri. Varsayılanlar sticker sayfası içindir: 0,8 mm kenar payı, bıçak
/// basıncı 42, 1 mm yumuşatma, şekiller ayrı, delikler kesilmez.
/// </summary>
public sealed record CutOptions
{
    /// <summary>Bıçak kâğıdı; sticker işinde medyanın kâğıdı <see cref="WithSheet"/> ile verilir.</summary>
    public CutSheet Sheet { get; init; } = CutSheet.Sheet4x6;

    public FillMethod FillMethod { get; init; } = FillMethod.Fit;

    /// <summary>Yerleşim ölçeğinin çarpanı (1 = değişiklik yok).</summary>
    public double ScaleRatio { get; init; } = 1.0;

    /// <summary>Kâğıt kenarında bırakılan pay, ızgara pikseli.</summary>
    public int Margin { get; init; }

    /// <summary>Açı, derece; yol birime geçerken döndürülür.</summary>
    public double Angle { get; init; }

    public BinarizeOptions Binarize { get; init; } = new();

    /// <summary>Şekilden kesim çizgisine kadar bırakılan pay, mm.</summary>
    public double DilationMm { get; init; } = 0.8;

    public KernelShape DilationShape { get; init; } = KernelShape.Ellipse;

    /// <summary>Sayfadaki şekiller ayrı ayrı kesilir; şişirme onları birleştirmez.</summary>
    public bool KeepShapesSeparate { get; init; } = true;

    /// <summary>Birbirine değen şekilleri ayırmak için aşındırma, mm. 0 = aşındırma yok.</summary>
    public double SeparationErodeMm { get; init; }

    /// <summary>Ayrılan her şeklin geri kapatılması (closing), mm. 0 = kapatma yok.</summary>
    public double SeparationCloseMm { get; init; }

    /// <summary>İki kesim çizgisi arasında kalacak en küçük aralık, mm.</summary>
    public double MinCutSpacingMm { get; init; } = 1.0;

    /// <summary>Delikler de kesilir.</summary>
    public bool IncludeHoles { get; init; }

    /// <summary>null = otomatik (ContourTracer.AutoMinArea).</summary>
    public double? MinArea { get; init; }

    public ChainApproximation ChainApproximation { get; init; } = ChainApproximation.Simple;

    public int MaxContours { get; init; } = 100;

    /// <summary>Hiç kontur çıkmazsa görselin dikdörtgeni kesilir.</summary>
    public bool CutImageBoundsWhenEmpty { get; init; } = true;

    /// <summary>null = yumuşatma yok; o zaman <see cref="Simplify"/> uygulanır.</summary>
    public CutSmoothingOptions? Smoothing { get; init; } = new();

    public SimplifyOptions? Simplify { get; init; } = new();

    public CutSeam Seam { get; init; } = CutSeam.BottomLeft;

    /// <summary>null = overcut yok; yol ilk noktası tekrarlanarak kapatılır.</summary>
    public OvercutOptions? Overcut { get; init; } = new();

    /// <summary>Overcut deliklere de uygulanır.</summary>
    public bool OvercutHoles { get; init; }

    public int KnifePressure { get; init; } = 42;

    public string Version { get; init; } = PltDocument.DefaultVersion;

    /// <summary>Kesim bitince bıçağın kalktığı nokta; null = park yok.</summary>
    public CutPoint? Park { get; init; } = PltDocument.DefaultPark;

    /// <summary>Aynı seçenekler, başka kâğıt için.</summary>
    public CutOptions WithSheet(CutSheet sheet) => this with { Sheet = sheet };
}
