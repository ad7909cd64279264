using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.WordPortraitLibrary.Models;
using GalriVio.Client.WordPortraitLibrary.Models.Entities;
using GalriVio.WordPortraitLibrary.Core.Enums;
using GalriVio.WordPortraitLibrary.Core.Models.Api;
using GalriVio.WordPortraitLibrary.Core.Models;
using System.Diagnostics;

namespace GalriVio.Client.WordPortraitLibrary.Services;

/// <summary>
/// Word Portrait layer'ını tek adımlı session akışına bağlar: WordPortrait engine ile işler,
/// sonuçta foto üzerine kelime portresi döndürür.
///
/// Temel kavramlar:
/// - Kelimeler katman ayarından gelir ("WordsText").
/// - Bir sonuç tüm bağlı katmanlara dağıtılmaz; katman başına ayrı job ilerler.
/// - Sadece fotoğraf. Sonuç fotoğraf değilse adım hata verir.
/// </summary>
public sealed class WordPortraitSessionTransformer
    : SessionMediaTransformerBase<
        WordPortraitGenerateResultLocalEntity,
        GalriVio.WordPortraitLibrary.Core.Models.Dto.WordPortraitGenerateResultDto,
        WordPortraitGenerateRunRequest,
        WordPortraitResultCode,
        WordPortraitParameters,
        WordPortraitModel>
{
    /// <summary>
    /// Must equal the layer type key registered in AddWordPortraitServices. BuildRequest and
    /// BelongsToLayer compare against it with case-sensitive ordinal equality.
    /// </summary>
    private const string Layer = "WordPortrait";
    /// <summary>
    /// A single shared array, so LayerTypes hands out the same instance on every call.
    /// </summary>
    private static readonly string[] Layers = [Layer];

    private readonly WordPortraitResultService _service;
    private readonly ImageProcessorLocalService _images;

    /// <summary>
    /// The session manager takes its transformers when the booth starts, before the sign-in: the
    /// result sync that sends this transformer's jobs is made with it, so it runs from the sign-in on.
    /// </summary>
    public WordPortraitSessionTransformer(
        WordPortraitResultService service,
        ImageProcessorLocalService images,
        WordPortraitResultCloudSyncService resultSync)
        : base(service, images)
    {
        _service = service;
        _images = images;
    }

    public override string Key => "wordportrait";
    public override IReadOnlyCollection<string> LayerTypes => Layers;
    public override string HardFailureSessionCode => "BackgroundRemoverError";
    public override string ErrorTitleKey => "WordPortraitErrorTitle";

    /// <summary>Her katman kendi işlediği fotoğrafı almalı, katmanlar sonucu paylaşmamalı.</summary>
    public override bool ResultSharedByLinkedLayers => false;

    /// <summary>Engine çıktı vermese bile fotoğraf katmanı görünür kalır (orijinal devam eder).</summary>
    public override bool KeepLayerWhenNoResult => true;

    protected override string LogTag => "WORDPORTRAIT";

    /// <summary>
    /// Returns null, and so creates no job, for a layer of another type or one whose settings hold
    /// no words. Words and style both come from the same LayerSettingsJson string.
    /// </summary>
    protected override WordPortraitGenerateRunRequest? BuildRequest(ISessionLayer layer)
    {
        if (layer.LayerType != Layer)
            return null;

        // Kelime yoksa varsayılan kelime kullanılmaz; iş üretilmez.
        var layerJson = layer.GetSetting("LayerSettingsJson");
        var wordsText = GalriVio.Client.WordPortraitLibrary.Models.WordPortraitLayerSettingsJson
            .DeserializeWordsText(layerJson);

        // Example: "sun, sea;sky" gives 3 words, and an absent or blank WordsText gives 0.
        var words = WordPortraitWords.Split(wordsText);
        if (words.Count == 0)
        {
            Trace.WriteLine("[WORDPORTRAIT] kelime YOK — sebep: katmanin ayarinda kelime tanimli degil (template editorunde 'Words' alani bos). Is uretilmeyecek, katman orijinal fotografa dusecek.");
            return null;
        }

        Trace.WriteLine($"[WORDPORTRAIT] kelime kaynagi: katman ayari, ham=\"{wordsText}\" -> {words.Count} kelime.");

        // Deserialize already fills defaults, clamps ToneBands and replaces an unknown font name
        // before the line below runs.
        var settings = GalriVio.Client.WordPortraitLibrary.Models.WordPortraitLayerSettingsJson
            .Deserialize(layerJson);

        // Font: engine'e bilinmeyen ad gitmesin. Bilinmeyen/geçersiz ad → güvenli varsayılan (ilk aday).
        settings.FontName = WordPortraitWords.EnsureKnownFont(settings.FontName);

        // The model carries no type. The word list and all style settings travel in
        // InputParameters.
        return new WordPortraitGenerateRunRequest
        {
            Data = new WordPortraitModel { Type = WordPortraitModelType.None },
            InputParameters = settings.ToParameters(words),
        };
    }

    /// <summary>
    /// The job itself is not inspected. Any job of this transformer matches every WordPortrait
    /// layer.
    /// </summary>
    protected override bool BelongsToLayer(WordPortraitGenerateResultLocalEntity job, string layerType)
        => layerType == Layer;

    // Engine'in işleyemediği girdi hataları kesin hata sayılır.
    protected override bool IsHardFailure(WordPortraitResultCode code)
        => code == WordPortraitResultCode.SourceVideoNotSupported
           || code == WordPortraitResultCode.InputFileNotFound;

    /// <summary>
    /// Job'un güncel kaydını repodan okur (çağırandan gelen instance eski olabilir).
    /// Yalnızca fotoğraf sonucu desteklenir; medya yerel ya da bulut kimliğiyle image reposundan çözülür.
    /// </summary>
    protected override MediaLocalEntity? ResolveResultMedia(WordPortraitGenerateResultLocalEntity job)
    {
        // DB'deki güncel kayıt; yoksa çağırandakine düş.
        var fresh = _service.ResultRepository.GetById(job.LocalId) ?? job;

        // There is no result media while the local id is zero or less and the cloud id is null or
        // empty.
        if (fresh.ResultMediaLocalId <= 0 && string.IsNullOrEmpty(fresh.ResultMediaCloudId))
            return null;

        // Any result type other than Image throws here instead of being resolved.
        if (fresh.ResultMediaType != GalriVio.UserDataLibrary.Core.Models.Dto.MediaType.Image)
            throw new System.NotSupportedException("Word Portrait VIDEO DESTEKLENMIYOR");

        // Medyayı image reposuyla çöz.
        return fresh.ResultMediaLocalId > 0
            ? _images.Repository.GetById(fresh.ResultMediaLocalId)
            : _images.Repository.GetByCloudId(fresh.ResultMediaCloudId)!.ResponseObject;
    }
}
