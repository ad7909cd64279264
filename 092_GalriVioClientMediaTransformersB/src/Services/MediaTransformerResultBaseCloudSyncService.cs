using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Repositories;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Services;

/// <summary>
/// Media-transform sonuc kaydini cloud'a tasiyan ve
/// sunucu uzerindeki isin sonucunu cekip yerel media kaydina baglayan ortak
/// CloudSync altyapisi.
///
/// Uzak cagrilar protected soyut metotlara delege edilir.
/// </summary>
public abstract class MediaTransformerResultBaseCloudSyncService<
    TResult,
    TResultDtoModel,
    TGenerateRunRequest,
    TProcessResultCode,
    TInput,
    TDataDtoModel> : CloudSyncServiceBase
    where TResult : MediaTransformerResultEntityBase<
        TResultDtoModel,
        TGenerateRunRequest,
        TProcessResultCode,
        TInput,
        TDataDtoModel>, new()
    where TGenerateRunRequest : MediaTransformerGenerateRunRequestBase<TInput, TDataDtoModel>, new()
{
    private readonly IFileTypeMapper _fileTypeMapper;

    protected abstract MediaTransformerResultRepository<
        TResult,
        TResultDtoModel,
        TGenerateRunRequest,
        TProcessResultCode,
        TInput,
        TDataDtoModel> ResultRepository { get; }

    /// <summary>Servisin <c>NotFound</c> uyesinin proje-spesifik enum degeri.</summary>


    protected abstract TProcessResultCode NotFoundResultCode { get; }

    /// <summary>Servisin <c>Timeout</c> uyesinin proje-spesifik enum degeri.</summary>


    protected abstract TProcessResultCode TimeoutResultCode { get; }

    /// <summary>Servisin result media isleme icin ayrilmis public yuzeyi.</summary>


    protected abstract BaseMediaTransformerResultService<
        TResult,
        TResultDtoModel,
        TGenerateRunRequest,
        TProcessResultCode,
        TInput,
        TDataDtoModel> ResultService { get; }

    /// <summary>
    /// Sunucu tarafindaki bir <paramref name="code"/> kalici failure mi? True ise tekrar tekrar
    /// denemek yerine entity direkt <c>NoCredit</c> / <c>MinEmbeddingTokenRequired</c>
    /// benzeri durumda sonlanir.
    /// </summary>

    protected abstract bool IsTerminalFailureCode(TProcessResultCode code);

    /// <summary>
    /// Sunucu tarafindaki bir <paramref name="code"/> basarili veya finalize kabul edilebilir
    /// sonuc mu? (<c>Success</c> veya <c>Pending</c>.)
    /// </summary>

    protected abstract bool IsNonFailureCode(TProcessResultCode code);

    /// <summary>Genel generation hatasinin proje-spesifik enum degeri.</summary>

    protected abstract TProcessResultCode GenerationFailedResultCode { get; }

    /// <summary>
    /// Bir generation'in tahmini suresini (saniye cinsinden) doner.
    /// </summary>

    protected abstract double GetEstimatedGenerationTimeSeconds(TResult entity);

    /// <summary>
    /// Uzak endpoint'e generation request'ini gonderip sonucu dondurur.
    /// Servisin ozel repository'si ile request alanlari (UserId, RequestId, image vb.)
    /// degisebilir; base service entity yapisini bilmez.
    /// </summary>
    /// <param name="entity">Isleme alinan lokal entity.</param>
    /// <returns>Uzak sonuc ve bayraklar.</returns>
    protected abstract Task<GenerateCreateResponse> SendGenerateRequestAsync(TResult entity);

    /// <summary>
    /// Uzak endpoint'ten result ceker (polling). Servisin request modeli
    /// sadece LocalId/CloudId taslayabilir - extra alanlar (UserId vb.) gerekiyorsa
    /// proje reposu override eder.
    /// </summary>
    protected abstract Task<GetResultPollingResponse> SendGetResultRequestAsync(TResult entity);

    /// <summary>Tahmini sure icinde polling baslamadan onceki oran (default <c>0.5</c>).</summary>

    protected virtual double InitialWaitFactor => 0.5;

    /// <summary>Polling acildiktan sonra iki GetResult istegi arasindaki kisa bekleme (default <c>1 sn</c>).</summary>

    protected virtual TimeSpan ResultPollInterval => TimeSpan.FromMilliseconds(1000);

    /// <summary>Tahmini sure sonrasi kac kat beklenip timeout ile kapatilir (default <c>11</c>).</summary>

    protected virtual double GiveUpFactor => 11;

    /// <summary>
    /// Sunucu <paramref name="entity"/>'deki generation icin kac saniye sonra pes etmeli?
    /// Default'ta <see cref="GetEstimatedGenerationTimeSeconds"/> * <see cref="GiveUpFactor"/>;
    /// proje uzerinden ozel limit dayatmaya izin verir.
    /// </summary>
    /// <param name="entity">Ilgili result entity.</param>
    /// <param name="estimatedSeconds">Lokal sondaj suresi.</param>
    /// <returns>Server-side timeout sinirinin toplam sn karsiligi.</returns>
    protected virtual double GetGiveUpSeconds(TResult entity, double estimatedSeconds)
        => estimatedSeconds * GiveUpFactor;

    // ----- Instrumentation: bir result'un neden takilip kalabilecegini trace ile gorunur kilar -----
    private readonly ConcurrentDictionary<int, byte> _pollInFlight = new();         // ayni anda birden fazla GetResultAsync calistirmayi engeller (duplicate baglanti)
    private readonly ConcurrentDictionary<int, DateTime> _lastPollUtc = new();      // ayni entity'ye ard arda GetResult istegi per-entity throttle
    /// <summary>
    /// Used only for log output and cleared when the entity reaches an end state.
    /// </summary>
    private readonly ConcurrentDictionary<int, int> _pollCount = new();             // log/loops icin _pollInFlight disindaki counter
    // Girdi dosyasi sunucuda 404 alinirsa sinirli sayida tekrar denemek (upload henuz cok yeni gelmis olabilir) - maks 5, ustel geri-cekilme.
    private readonly ConcurrentDictionary<int, int> _createNotFoundAttempts = new();
    // Sunucu 5xx (ornegin 502/503/504 - yayilim veya gecici ayak sallanmasi) dondururse entity'yi
    // hizli markalayip finalize etmek yerine, 5xx icin ayri bir counter ile yavasca tekrar deniyoruz.
    // Boylece gecici sorunlar otomatik kurtariliyor, kalici sorunlar ise kapanmadan evvel log'a duser.
    private const int MaxCreateNotFoundAttempts = 5;
    /// <summary>
    /// This counts 5xx responses only and closes the entity past MaxCreateServerErrorAttempts.
    /// _createRetryCount counts every retried failure and sets the delay.
    /// </summary>
    private readonly ConcurrentDictionary<int, int> _createServerErrorAttempts = new();
    private readonly ConcurrentDictionary<int, int> _createRetryCount = new();
    // Import isteginin baslangic zamani; uzun sure teslim edilmeyen sonuclarin loglanmasi icin.
    private readonly ConcurrentDictionary<int, DateTime> _importStartedUtc = new();
    /// <summary>
    /// Marks entities whose undelivered log was already written, so each is logged once.
    /// </summary>
    private readonly ConcurrentDictionary<int, byte> _undeliveredLogged = new();
    private DateTime _lastUndeliveredCountUtc = DateTime.MinValue;
    private const int MaxCreateServerErrorAttempts = 8;

    protected MediaTransformerResultBaseCloudSyncService(
        ILogger<CloudSyncServiceBase> logger,
        IApiClientService apiClientService,
        IAuthReadOnly authService)
        : base(logger, apiClientService, authService, TimeSpan.FromMilliseconds(500))
    {
    }

    /// <summary>
    /// Subclass constructor'la subscribe etmez; lokal queue hazir olduktan sonra
    /// kendi ctor'unda <see cref="InitializeResultSync"/> cagirir.
    /// </summary>
    protected void InitializeResultSync()
    {
        // This must run only after ResultRepository returns a usable instance. A base constructor
        // runs before the derived constructor body, so this call cannot be made from the base
        // constructor.
        ResultRepository.EntityUpdated += OnResultChanged;
        ResultRepository.NewEntityInserted += OnResultChanged;

        // Entities left unfinished by an earlier run are picked up here through the low-priority
        // queue.
        FillLowPriorityQueue();
    }

    /// <summary>
    /// Yerel result entity'si degistiginde veya yeni eklendiginde bu id'yi ana queue'ya atip
    /// CloudSync'i hemen aktif yapar.
    /// </summary>
    /// <param name="sender">Repository event gonderen.</param>
    /// <param name="e">Event payload.</param>
    private void OnResultChanged(object? sender, TResult e)
    {
        MainQueue.Enqueue(e.LocalId);
        ForceSyncNow();
    }

    /// <summary>
    /// CloudSync'in ana is dongusu. Lokal ana ve tampon kuyruklari doner; her entity
    /// icin <see cref="ProcessEntityAsync"/>'e gider.
    /// </summary>
    /// <param name="stoppingToken">Hosted service iptal tokeni.</param>
    protected override async Task JobAsync(CancellationToken stoppingToken)
    {
        // The tail queue is refilled only once it is empty, so the same not-completed ids are not
        // queued twice on every run.
        if (SecondQueue.Count == 0)
        {
            FillLowPriorityQueue();
        }

        do
        {
            // Process the items currently in the main queue first, then take one item
            // from the second queue.
            int mainCount = MainQueue.Count;
            if (mainCount > 0)
            {
                for (int i = 0; i < mainCount; i++)
                {
                    if (MainQueue.TryDequeue(out int id))
                    {
                        await ProcessEntityAsync(id);
                    }
                }
            }

            // Pull one entity off the tail queue; the outer DO loop keeps us iterating while
            // the tail queue still has more to handle.
            if (SecondQueue.TryDequeue(out int cid))
            {
                await ProcessEntityAsync(cid);
            }
        }
        while (SecondQueue.Count > 0);
    }

    /// <summary>
    /// Tek bir lokal entity icin ilgili asamanin (Create/Poll/Import/Check)
    /// metodunu cagirir.
    /// </summary>
    private async Task ProcessEntityAsync(int id)
    {
        // Queued ids can refer to entities deleted since they were enqueued. Those ids are dropped
        // here.
        TResult? entity = ResultRepository.GetById(id);

        if (entity == null || entity.Deleted)
        {
            _ = ResultRepository.GetAll();
            return;
        }

        // Completed and Failed are end states and do nothing. Statuses not listed are ignored.
        switch (entity.ProcessStatus)
        {
            case ProcessLocalResultStatus.ReadyToStart:
                await CreateAsync(entity);
                break;

            case ProcessLocalResultStatus.ProcessStarted:
                await GetResultAsync(entity);
                break;

            case ProcessLocalResultStatus.ProcessResultGet:
                await ImportMediaAsync(entity);
                break;

            case ProcessLocalResultStatus.ImportImagesStarted:
                await CheckMediaAsync(entity);
                break;

            case ProcessLocalResultStatus.Completed:
                break;

            case ProcessLocalResultStatus.Failed:
                break;
        }
    }

    /// <summary>
    /// Lokal generation request'ini cloud'a gonderir. Server yanitina gore entity
    /// asagidaki durumlardan birine tasinir: ProcessStarted (poll'e hazir),
    /// Failed (kalici basarisiz), veya gecici hatada Creating'de kalip tekrar denenir.
    /// </summary>
    private async Task CreateAsync(TResult entity)
    {
        // Input image has not been uploaded to the server yet; do not send an empty
        // InputImageCloudId.
        if (string.IsNullOrEmpty(entity.Request.InputImageCloudId))
        {
            entity.ResultCode = NotFoundResultCode;
            entity.ProcessStatus = ProcessLocalResultStatus.Failed;
            entity.Message = "Image is not sync to cloud!";
            ResultRepository.MarkAsCompleted(entity);
            return;
        }

        // [AITIME] Local timestamp before the create request is sent.
        Trace.WriteLine($"[AITIME] {DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss.fffZ} {GetType().Name} create-send result={entity.LocalId} input={entity.Request.InputImageCloudId} queuedAt={entity.GeneratedTime.ToUniversalTime():yyyy-MM-ddTHH:mm:ss.fffZ}");
        
        GenerateCreateResponse response = await SendGenerateRequestAsync(entity);
        Trace.WriteLine($"[AITIME] {DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss.fffZ} {GetType().Name} create-resp result={entity.LocalId} ok={response.Success} status={(int)response.StatusCode} code={response.ResultCode}");

        if (!response.Success)
        {
            // Credit/token guard was hit on the server, no point retrying - permanent failure.
            if (response.StatusCode == HttpStatusCode.PaymentRequired ||
                IsTerminalFailureCode(response.ResultCode))
            {
                entity.ResultCode = response.ResultCode;
                entity.ProcessStatus = ProcessLocalResultStatus.Failed;
                entity.Message = response.Message;
                ResultRepository.MarkAsCompleted(entity);
                return;
            }

            // Input image was not found on the server yet: give the upload a little time and retry with exponential backoff.
            if (EqualityComparer<TProcessResultCode>.Default.Equals(response.ResultCode, NotFoundResultCode))
            {
                // This counter is cleared as soon as any other kind of failure arrives, so only
                // consecutive not-found responses count toward the limit.
                int attempt = _createNotFoundAttempts.AddOrUpdate(entity.LocalId, 1, (_, n) => n + 1);

                if (attempt > MaxCreateNotFoundAttempts)
                {
                    _createNotFoundAttempts.TryRemove(entity.LocalId, out _);
                    entity.ResultCode = NotFoundResultCode;
                    entity.ProcessStatus = ProcessLocalResultStatus.Failed;
                    entity.Message = "Input image not found on server.";
                    ResultRepository.MarkAsCompleted(entity);
                    Trace.WriteLine($"[CREATEWAIT] {GetType().Name} result={entity.LocalId} KAPATILDI: girdi gorseli sunucuda {MaxCreateNotFoundAttempts} denemede de bulunamadi cid={entity.Request.InputImageCloudId}");
                    return;
                }

                // Backoff for attempts 1 to 5 is 5, 10, 20, 40 and 80 s. The sixth not-found
                // response closes the entity at the check above.
                TimeSpan delay = TimeSpan.FromSeconds(5 * Math.Pow(2, attempt - 1));
                Trace.WriteLine($"[CREATEWAIT] {GetType().Name} result={entity.LocalId} girdi gorseli sunucuda yok (deneme {attempt}/{MaxCreateNotFoundAttempts}) -> {delay.TotalSeconds:0} sn sonra yeniden cid={entity.Request.InputImageCloudId}");
                _ = ForceAfterTimeAsync(delay, entity.LocalId);
                return;
            }

            // Not a not-found response: reset the not-found counter.
            _createNotFoundAttempts.TryRemove(entity.LocalId, out _);

            // HTTP 4xx (Bad Request, Forbidden, vb.) kalici validation/auth hatalari - retry anlamsiz,
            // direkt kalici failure'a tasiyalim.
            if ((int)response.StatusCode >= 400 && (int)response.StatusCode < 500)
            {
                entity.ResultCode = response.ResultCode;
                entity.ProcessStatus = ProcessLocalResultStatus.Failed;
                entity.Message = string.IsNullOrEmpty(response.Message)
                    ? $"Request rejected by server ({(int)response.StatusCode})."
                    : response.Message;
                ResultRepository.MarkAsCompleted(entity);
                return;
            }

            bool isServerError = (int)response.StatusCode >= 500 && (int)response.StatusCode < 600;
            // This counter is raised for every retried failure, 5xx or not, and only it drives the
            // retry delay. Failures that are neither 4xx nor 5xx have no attempt cap here and keep
            // retrying, with the delay capped at 300 s.
            int retryAttempt = _createRetryCount.AddOrUpdate(entity.LocalId, 1, (_, n) => n + 1);

            if (isServerError)
            {
                int serverErrorAttempt = _createServerErrorAttempts.AddOrUpdate(entity.LocalId, 1, (_, n) => n + 1);

                // The limit is exceeded on the ninth 5xx response, so eight 5xx replies are
                // retried before the entity fails.
                if (serverErrorAttempt > MaxCreateServerErrorAttempts)
                {
                    _createServerErrorAttempts.TryRemove(entity.LocalId, out _);
                    _createRetryCount.TryRemove(entity.LocalId, out _);
                    entity.ResultCode = GenerationFailedResultCode;
                    entity.ProcessStatus = ProcessLocalResultStatus.Failed;
                    entity.Message = string.IsNullOrEmpty(response.Message)
                        ? $"Server error ({(int)response.StatusCode}). Please try again."
                        : response.Message;
                    ResultRepository.MarkAsCompleted(entity);
                    Trace.WriteLine($"[CREATERETRY] {GetType().Name} result={entity.LocalId} KAPATILDI: sunucu {MaxCreateServerErrorAttempts} denemede de {(int)response.StatusCode} dondu");
                    return;
                }
            }

            // Transient HTTP failure - entity Creating'de kalir, exponential backoff ile tekrar denenir.
            TimeSpan retryDelay = TimeSpan.FromSeconds(Math.Min(300, 5 * Math.Pow(2, Math.Min(retryAttempt, 7) - 1))); // 5s, 10s, 20s, 40s, 80s, 160s, 300s, 300s...
            Trace.WriteLine($"[CREATERETRY] {GetType().Name} result={entity.LocalId} HTTP {(int)response.StatusCode} (deneme {retryAttempt}) -> {retryDelay.TotalSeconds:0} sn sonra yeniden");
            _ = ForceAfterTimeAsync(retryDelay, entity.LocalId);
            return;
        }

        if (entity.ProcessStatus == ProcessLocalResultStatus.Failed)
        {
            // SendGenerateRequestAsync may already have marked the entity as Failed;
            // in that case only the event is fired and the ResultCode is kept.
            entity.InvokeCloudSyncCompleted();
            return;
        }

        // Successful creation - transient failure counters are unneeded, clean any remaining entries.
        _createNotFoundAttempts.TryRemove(entity.LocalId, out _);
        _createServerErrorAttempts.TryRemove(entity.LocalId, out _);
        _createRetryCount.TryRemove(entity.LocalId, out _);

        entity.SetParameters(response.GenerateResult);
        // ProcessRunTime is the base for both the initial wait and the give-up window. It starts
        // when the server accepts the job, not when the job was queued.
        entity.ProcessRunTime = DateTime.UtcNow;
        // [AITIME] Local asama-log: server kabul etti, CloudId alindi.
        Trace.WriteLine($"[AITIME] {DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss.fffZ} {GetType().Name} create-ok result={entity.LocalId} cloudId={entity.CloudId} est={GetEstimatedGenerationTimeSeconds(entity)}s");
        // The status is set before Update so the ProcessStarted transition is saved. ForceSyncNow
        // then lets the first poll pass run right away; that pass only reschedules itself until
        // the initial wait has elapsed.
        entity.ProcessStatus = ProcessLocalResultStatus.ProcessStarted;
        ResultRepository.Update(entity);
        entity.InvokeCloudSyncCompleted();
        entity.InvokeStarted();
        ForceSyncNow();
    }

    /// <summary>
    /// Cloud'daki result'u sorgular. Tahmini surenin bir kismi (InitialWaitFactor)
    /// dolana kadar bekler, timeout sinirina (GiveUpFactor) kadar poll eder;
    /// basarili sonucta ProcessResultGet'e, basarisiz veya zaman asiminda Failed'a tasir.
    ///
    /// Ayni entity icin ayni anda tek poll calisir ve iki poll arasinda en az
    /// <see cref="ResultPollInterval"/> beklenir.
    /// </summary>
    private async Task GetResultAsync(TResult entity)
    {
        // Only one poll per entity may run at a time, because the main queue, the tail queue and
        // delayed forces can all deliver the same id. The finally block releases the slot even
        // when the request throws.
        if (!_pollInFlight.TryAdd(entity.LocalId, 0))
        {
            Trace.WriteLine($"[POLLDIAG] {GetType().Name} result={entity.LocalId} SKIP (already in-flight)");
            return;
        }

        try
        {
            DateTime runTime = entity.ProcessRunTime.ToUniversalTime();
            double estimatedSeconds = GetEstimatedGenerationTimeSeconds(entity);

            // Worked example: an estimate of 20 s with InitialWaitFactor 0.5 means no GetResult
            // request goes out until 10 s after ProcessRunTime. Until then the entity is only
            // rescheduled every ResultPollInterval.
            if (DateTime.UtcNow < runTime.AddSeconds(estimatedSeconds * InitialWaitFactor))
            {
                // The result will not be produced this quickly; pull it again after an appropriate delay.
                _ = ForceAfterTimeAsync(ResultPollInterval, entity.LocalId);
                return;
            }

            // The upper time limit for the server to finish has passed. The timeout failure
            // is recorded only if a result check was made within the last 10 seconds;
            // otherwise the result is polled once more first.
            if (runTime.AddSeconds(GetGiveUpSeconds(entity, estimatedSeconds)) < DateTime.UtcNow)
            {
                if (entity.LastResultCheckTime.AddSeconds(10) > DateTime.UtcNow)
                {
                    entity.ProcessStatus = ProcessLocalResultStatus.Failed;
                    entity.Message = "Generation timed out. Please try again later.";
                    entity.ResultCode = TimeoutResultCode;
                    ResultRepository.MarkAsCompleted(entity);
                    Trace.WriteLine($"[POLLDIAG] {GetType().Name} result={entity.LocalId} → TIMEOUT after {(_pollCount.TryGetValue(entity.LocalId, out int c) ? c : 0)} polls");
                    _pollCount.TryRemove(entity.LocalId, out _);
                    _lastPollUtc.TryRemove(entity.LocalId, out _);
                    return;
                }
            }

            // Tight-loop guard: if the same entity was just polled a moment ago, wait the
            // remaining interval before asking again.
            if (_lastPollUtc.TryGetValue(entity.LocalId, out var prev))
            {
                var sincePrev = DateTime.UtcNow - prev;
                if (sincePrev < ResultPollInterval)
                {
                    // Worked example: with a 1 s interval and 300 ms since the last poll, the next
                    // attempt is scheduled 700 ms later.
                    _ = ForceAfterTimeAsync(ResultPollInterval - sincePrev, entity.LocalId);
                    return;
                }
            }

            // [AITIME] Bu poll turunda sunucuya atilan istegi damgala.
            Trace.WriteLine($"[AITIME] {DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss.fffZ} {GetType().Name} poll-send result={entity.LocalId} cloudId={entity.CloudId}");

            GetResultPollingResponse response = await SendGetResultRequestAsync(entity);
            Trace.WriteLine($"[AITIME] {DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss.fffZ} {GetType().Name} poll-resp result={entity.LocalId} cloudId={entity.CloudId} api={response.ApiSuccess} completed={response.Completed} success={response.GenerationSuccess}");

            // Both timestamps are taken after the response arrives, so the throttle interval is
            // counted from the end of the last request.
            _lastPollUtc[entity.LocalId] = DateTime.UtcNow;
            entity.LastResultCheckTime = DateTime.UtcNow;

            // Instrumentation: every poll is logged with its API and generation state.
            int totalPolls = _pollCount.AddOrUpdate(entity.LocalId, 1, (_, c) => c + 1);
            Trace.WriteLine($"[POLLDIAG] {GetType().Name} result={entity.LocalId} poll#{totalPolls} api={response.ApiSuccess} completed={response.Completed} success={response.GenerationSuccess} code={response.ResultCode} msg='{response.Message}'");

            // Treat "Completed && !Success" as a failed terminal regardless of ApiSuccess.
            bool completedAsFail = response.Completed && !response.GenerationSuccess;

            // Transient API failure: plan a new attempt after the usual ResultPollInterval.
            // A final failure from the server must still terminate the entity.
            if (!response.ApiSuccess && !completedAsFail)
            {
                // Saving here persists LastResultCheckTime even though the call failed. The
                // timeout branch relies on that recent check time.
                ResultRepository.Update(entity);
                _ = ForceAfterTimeAsync(ResultPollInterval, entity.LocalId);
                return;
            }

            if (response.Completed && response.GenerationSuccess)
            {
                entity.SetParameters(response.Result);
                entity.ProcessStatus = ProcessLocalResultStatus.ProcessResultGet;
                ResultRepository.Update(entity);
                Trace.WriteLine($"[POLLDIAG] {GetType().Name} result={entity.LocalId} → SUCCESS after {totalPolls} polls");
                _pollCount.TryRemove(entity.LocalId, out _);
                _lastPollUtc.TryRemove(entity.LocalId, out _);
                ForceSyncNow();
                return;
            }

            if (response.Completed)
            {
                // Generation finished with a failure -> terminal Failed (so it never polls or re-creates again).
                // Non-failure codes (Success/Pending) are mapped to GenerationFailedResultCode.
                entity.ProcessStatus = ProcessLocalResultStatus.Failed;
                // A failed completion that carries Success or Pending is stored as
                // GenerationFailedResultCode, so a Failed entity never holds a non-failure code.
                entity.ResultCode = IsNonFailureCode(response.ResultCode) ? GenerationFailedResultCode : response.ResultCode;
                entity.Message = response.Message;
                ResultRepository.MarkAsCompleted(entity);
                Trace.WriteLine($"[POLLDIAG] {GetType().Name} result={entity.LocalId} → FAIL (nested Completed && !Success) code={response.ResultCode} after {totalPolls} polls");
                _pollCount.TryRemove(entity.LocalId, out _);
                _lastPollUtc.TryRemove(entity.LocalId, out _);
                ForceSyncNow();
                return;
            }

            // Still queued: try again after the usual interval.
            _ = ForceAfterTimeAsync(ResultPollInterval, entity.LocalId);
        }
        finally
        {
            // Only the in-flight slot is released here. The poll count and last-poll time are
            // removed only on the terminal paths above.
            _pollInFlight.TryRemove(entity.LocalId, out _);
        }
    }

    /// <summary>
    /// Generation tamamlandiktan sonra result media dosyasinin cloud'dan lokal media
    /// kaydina (<see cref="MediaLocalEntity"/>) indirilmesini ister, sonucu loglar ve
    /// entity'yi <see cref="ProcessLocalResultStatus.ImportImagesStarted"/>'a tasir.
    /// </summary>
    private async Task ImportMediaAsync(TResult entity)
    {
        Trace.WriteLine($"[FIRSTAI] {DateTime.UtcNow:HH:mm:ss.fff} {GetType().Name} sonuc indirmesi istendi result={entity.LocalId}");
        // [AITIME] Import asamasi: server tarafindan hazirlanan media lokal media tablosuna aliniyor.
        var importResponse = await ResultService.ImportResultMediaFromCloud(entity);
        Trace.WriteLine($"[AITIME] {DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss.fffZ} {GetType().Name} import-queued result={entity.LocalId} cloudId={entity.CloudId} resultMedia={entity.ResultMediaCloudId} media={importResponse?.ResponseObject?.LocalId}");
        Trace.WriteLine($"[RESULTPULL] {GetType().Name} import result={entity.LocalId} cid={(string.IsNullOrEmpty(entity.ResultMediaCloudId) ? "<empty>" : entity.ResultMediaCloudId)} ok={importResponse?.Success} media={importResponse?.ResponseObject?.LocalId} msg={(importResponse?.Success == true ? "" : importResponse?.Message)}");

        // Start the undelivered clock for this entity at the import request.
        _importStartedUtc[entity.LocalId] = DateTime.UtcNow;

        entity.ProcessStatus = ProcessLocalResultStatus.ImportImagesStarted;
        ResultRepository.Update(entity, true);
    }

    /// <summary>
    /// Import edilmis result media'nin varligini kontrol eder; entity Failed olduysa
    /// takip kayitlari temizlenir, degilse uzun sure teslim edilmemisse loglanir.
    /// </summary>
    public async Task CheckMediaAsync(TResult entity)
    {
        ResultService.CheckResultMediaExist(entity);

        // CheckResultMediaExist may have set the entity to Failed. In that case its tracking
        // entries are removed so no undelivered log is written for it.
        if (entity.ProcessStatus == ProcessLocalResultStatus.Failed)
        {
            _importStartedUtc.TryRemove(entity.LocalId, out _);
            _undeliveredLogged.TryRemove(entity.LocalId, out _);
            return;
        }

        LogIfUndelivered(entity);
    }

    /// <summary>
    /// Sonucu henuz teslim edilmemis bir entity'nin bekleme suresi = import isteginden (veya ilk kontrolden) bu yana gecen sure.
    /// </summary>
    private TimeSpan UndeliveredAge(TResult entity)
    {
        // The dictionaries live only in memory. An entity with no import timestamp, for example
        // after a restart, starts its clock at this first check.
        DateTime start = _importStartedUtc.GetOrAdd(entity.LocalId, _ => DateTime.UtcNow);
        return DateTime.UtcNow - start;
    }

    private void LogIfUndelivered(TResult entity)
    {
        TimeSpan age = UndeliveredAge(entity);
        // The threshold is checked before TryAdd, so the once-only flag is set only when the log
        // line is actually written. Each entity is logged at most once.
        if (age < UndeliveredThreshold || !_undeliveredLogged.TryAdd(entity.LocalId, 0))
        {
            return;
        }

        Trace.WriteLine($"[RESULTPULL] {GetType().Name} UNDELIVERED result={entity.LocalId} age={age.TotalMinutes:F0}m cid={(string.IsNullOrEmpty(entity.ResultMediaCloudId) ? "<empty>" : entity.ResultMediaCloudId)} {ResultService.DescribeResultMedia(entity)}");
    }

    private void LogUndeliveredCount(List<TResult> notCompleted)
    {
        // _lastUndeliveredCountUtc starts at MinValue, so the first call logs. After that, both
        // the count and the cleanup below run at most once per UndeliveredThreshold.
        if (DateTime.UtcNow - _lastUndeliveredCountUtc < UndeliveredThreshold)
        {
            return;
        }

        _lastUndeliveredCountUtc = DateTime.UtcNow;

        List<TResult> waiting = notCompleted
            .Where(e => e.ProcessStatus == ProcessLocalResultStatus.ImportImagesStarted)
            .ToList();

        // Cleanup: dictionary entries of entities that got their result can be removed.
        var waitingIds = new HashSet<int>(waiting.Select(e => e.LocalId));
        // The keys are copied with ToList before entries are removed from the dictionary being
        // enumerated.
        foreach (var key in _importStartedUtc.Keys.Where(k => !waitingIds.Contains(k)).ToList())
        {
            _importStartedUtc.TryRemove(key, out _);
            _undeliveredLogged.TryRemove(key, out _);
        }

        if (waiting.Count == 0)
        {
            return;
        }

        // UndeliveredAge uses GetOrAdd, so counting also starts a clock for waiting entities that
        // lack one. Those entities are counted as under the threshold this time.
        int undelivered = waiting.Count(e => UndeliveredAge(e) >= UndeliveredThreshold);
        Trace.WriteLine($"[RESULTPULL] {GetType().Name} count waiting={waiting.Count} undelivered>{UndeliveredThreshold.TotalMinutes:F0}m={undelivered}");
    }

    /// <summary>
    /// Tamamlanmamis result kayitlarini dusuk oncelikli kuyruga ekler.
    /// </summary>
    private void FillLowPriorityQueue()
    {
        List<TResult> notCompleted = ResultRepository.GetNotCompletedEntities();
        LogUndeliveredCount(notCompleted);

        foreach (TResult entity in notCompleted)
        {
            SecondQueue.Enqueue(entity.LocalId);
        }
    }

    /// <summary>
    /// This single 10-minute value sets both the per-entity undelivered age and the interval
    /// between count logs.
    /// </summary>
    private static readonly TimeSpan UndeliveredThreshold = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Servisin uzak endpoint icin bekledigi sonuc donusum modeli. Protected yardimci
    /// record; subclass kendi <see cref="SendGenerateRequestAsync"/> implementasyonu icinde
    /// kullanmali.
    /// </summary>
    protected sealed record GenerateCreateResponse(
        bool Success,
        HttpStatusCode StatusCode,
        TProcessResultCode ResultCode,
        string Message,
        TResultDtoModel GenerateResult);

    /// <summary>
    /// Get-result polling yaniti; <see cref="GenerateCreateResponse"/> ile paralel olarak
    /// poll adiminda "Completed" veya "still queued" kararini aktarir.
    /// </summary>
    protected sealed record GetResultPollingResponse(
        bool ApiSuccess,
        bool Completed,
        bool GenerationSuccess,
        string Message,
        TResultDtoModel Result,
        TProcessResultCode ResultCode);
}
