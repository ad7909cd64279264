/*
 * Runs one line-art image effect for a single canvas image through AiEffectService and waits for
 * its completion callback. RunAsync checks the effect id, builds a request whose width is fixed at
 * 832 and whose height follows the canvas aspect ratio, and stores the request and input id on a
 * new local result entity before starting the run. The callback result is turned into an awaitable
 * task with a timeout and cancellation. A timeout, a content-filter refusal and any other failure
 * each raise their own exception type.
 */
using GalriVio.AiEffectLibrary.Core.Models;
using GalriVio.AiEffectLibrary.Core.Models.Api;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.AiEffectLibrary.Services;
using GalriVio.Client.SketchVideoLibrary.Exceptions;
using GalriVio.Client.SketchVideoLibrary.Models;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace GalriVio.Client.SketchVideoLibrary.Services;

/// <summary>
/// Istemcideki lokal line-art AI adimi: sunucudaki img2img efektini
/// cagirir ve yanitini bekler.
/// </summary>
public sealed class LineArtAiService
{
    /// <summary>
    /// Shared effect service; every call on it in RunAsync goes through the same result entity.
    /// </summary>
    private readonly AiEffectService _ai;
    private readonly ILogger _log;

    public LineArtAiService(AiEffectService ai, ILogger<LineArtAiService>? log = null)
    {
        _ai = ai;
        // With no logger supplied, log calls go to a no-op logger, so _log never needs a null
        // check.
        _log = log ?? NullLogger<LineArtAiService>.Instance;
    }

    /// <summary>
    /// Tek tuvalin lokal line-art AI ciktisi. Zaman asiminda TimeoutException,
    /// icerik filtresi reddinde LineArtContentRejectedException, diger
    /// basarisizliklarda InvalidOperationException firlatir.
    /// </summary>
    public async Task<AiEffectGenerateResultLocalEntity> RunAsync(string inputImageCloudId, LineArtAiOptions lineArt, CancellationToken ct = default)
    {
        string effectCloudId = lineArt.EffectCloudId;
        // Whitespace-only ids are rejected the same way as null or empty ones, so no request is
        // ever built without an effect.
        if (string.IsNullOrWhiteSpace(effectCloudId))
        {
            throw new InvalidOperationException(
                "Line-art efektinin cloudId'si verilmedi. Kayitli line-art efekti sunucuda " +
                "yaratilmadan eskiz uretilemez (urun ayari: line-art efekt kimligi).");
        }

        // Genislik sabit 832, yukseklik tuval en/boy oranindan.
        AiEffectGenerateRunRequest generateRunRequest = new()
        {
            InputImageCloudId = inputImageCloudId,
            MediaTransformerEntityCloudId = effectCloudId,
            InputParameters = AspectHint(lineArt),
            Data = new()
            {
                Provider = AiEffectProvider.GptImage2,
                Quality = AiEffectQuality.QualityLow,
            },
            InteractivePromptParameters = new(),
        };

        // Istek ve girdi kimligi calistirmadan ONCE kaydedilir.
        AiEffectGenerateResultLocalEntity eff = _ai.GenerateAiEffectResult(-1);
        // The request and input id are stored on the entity before RunAiEffectResult, so the run
        // starts with both already set.
        _ai.SetAiEffectRequest(eff, generateRunRequest);
        _ai.SetAiEffectInputCloudId(eff, inputImageCloudId);

        // RunContinuationsAsynchronously keeps the awaiting code from running inline on the thread
        // that invokes the callback.
        TaskCompletionSource<AiEffectGenerateResultLocalEntity> tcs = new(TaskCreationOptions.RunContinuationsAsynchronously);
        // TrySetResult rather than SetResult: if the callback fires a second time, the later
        // result is ignored instead of throwing.
        _ai.RunAiEffectResult(eff, e => tcs.TrySetResult(e));

        _log.LogInformation("[SketchVideo] Line-art AI baslatildi. input={In} effect={Eff}", inputImageCloudId, effectCloudId);

        AiEffectGenerateResultLocalEntity result;
        try
        {
            // WaitAsync only stops this wait. After Timeout it throws TimeoutException, and a
            // cancelled ct surfaces as OperationCanceledException, which is not caught here.
            // Neither one stops the effect run itself.
            result = await tcs.Task.WaitAsync(lineArt.Timeout, ct).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            // Teshis tasiyan istisna: ilerlemenin durdugu asama + iletildiyse
            // sunucunun ne dedigi eklenir.
            throw new TimeoutException(
                $"Line-art AI {lineArt.Timeout.TotalSeconds:0} sn icinde tamamlanmadi " +
                $"(ProcessStatus={eff.ProcessStatus}, ResultMediaCloudId={(string.IsNullOrWhiteSpace(eff.ResultMediaCloudId) ? "BOS" : "dolu")}, " +
                $"Message={(string.IsNullOrWhiteSpace(eff.Message) ? "BOS" : "\"" + eff.Message.Trim() + "\"")}). " +
                "AYIRT EDICI: ResultMediaCloudId BOS ise sunucu sonuc kimligi vermedi (sebep 3); " +
                "DOLU ise pull tamamlanmadi (sebep 2) ve IKI ALT HALI VAR: medya ENTITY'si hic YOK (GetByCloudId basarisiz), " +
                "YA DA entity VAR ama icerigi CEKILMEMIS (CurrentSyncStatus != Synced). Ikincisinde taban CIPLAK return ediyor, " +
                "YAS KONTROLU yok, ve RecoverStuckPullSyncing yalniz PullSyncing kurtardigi icin RemoteOnly kalan kayit SUPURGE KAPSAMI DISINDA " +
                "(client olctu: 49 gun asili). Entity var mi diye BAK. " +
                "entity hic ilerlemediyse ya CloudSync eager resolve edilmedi (sebep 1) ya da paketin poll gecisi bir istisnayla iptal oldu (sebep 4). " +
                "AYIRT ETMEK ICIN LOGA BAK: acilistaki eager resolve satiri varsa sebep 1 elenir " +
                "(YOKLUGU kanit DEGIL: log 5 MB'ta donuyor, once devir basligina/.1 dosyasina bak); " +
                "log'da \"loop error\" satiri varsa sebep 4 KESINDIR (ve o dal saniyede bir tekrarlar).");
        }

        // The content-rejection check comes before the generic failure check, so a filtered
        // refusal gets its dedicated exception and does not fall into InvalidOperationException.
        if (!result.IsSuccess && IsContentRejection(result.Message))
        {
            throw new LineArtContentRejectedException(
                "Line-art AI icerigi REDDETTI (E005): " + result.Message?.Trim());
        }

        if (!result.IsSuccess)
        {
            // The message carries both the numeric ResultCode and its enum name, so the log can be
            // read without looking up the enum.
            throw new InvalidOperationException(
                $"Line-art AI basarisiz (ResultCode={(int)result.ResultCode} = {result.ResultCode}). " +
                "Success=19; 17=RequestIsNotValid (istek gecersiz), 2=AiEffectError vb. Kod adina bak.");
        }
        return result;
    }

    /// <summary>
    /// Message'taki E005 (icerik filtresi) isaretini tanir: hem
    /// "flagged as sensitive" metni hem "(E005)" kodu kabul edilir.
    /// </summary>
    public static bool IsContentRejection(string? message)
        => !string.IsNullOrEmpty(message) &&
           (message.Contains("flagged as sensitive", StringComparison.OrdinalIgnoreCase) ||
            message.Contains("(E005)", StringComparison.Ordinal));

    private static AiEffectGenerateInputParameters AspectHint(LineArtAiOptions lineArt)
    {
        // The height is scaled from the fixed width by the aspect ratio and rounded. For example,
        // 16:9 gives 832 × 9 / 16 = 468, and 3:4 gives 832 × 4 / 3 = 1109.33, which rounds to
        // 1109.
        uint targetHeight = (uint)Math.Round(832d * lineArt.AspectHeight / lineArt.AspectWidth);
        return new AiEffectGenerateInputParameters
        {
            Width = LineArtCanvasWidth,
            Height = targetHeight,
        };
    }

    /// <summary>
    /// This is the fixed request width that AspectHint scales every height against.
    /// </summary>
    private const uint LineArtCanvasWidth = 832u;
}
