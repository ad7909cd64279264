using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Repositories;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace GalriVio.Client.MediaTransformersBaseLibrary.Services
{
    /// <summary>
    /// Bir AI goruntu uretim akisinin (caricature, media-enhancer vb.) is mantigi: result/girdi bind'ini
    /// junction uzerinden tutar, job'u baslatir ve tamamlanmis (basarili/basarisiz) result'u cozer.
    /// Turetilmis servis (ornegin CaricatureService) jenerik metodlari bu endpoint'lere baglayan ince bir sarmalayicidir.
    /// </summary>
    public abstract class BaseMediaTransformerResultService<TResult, TResultDto, TRunRequest, TResultCode, TInput, TDataDto>
        where TResult : MediaTransformerResultEntityBase<TResultDto, TRunRequest, TResultCode, TInput, TDataDto>, new()
        where TRunRequest : MediaTransformerGenerateRunRequestBase<TInput, TDataDto>, new()
    {
        private readonly IMediaProcessorService _mediaProcessorService;

        // Sonuc medyasi yerelde henuz yoksa sonsuz beklemeyi onleyen, sonuc-basina deneme sayisi limiti.
        private const int MaxReimportAttempts = 5;
        /// <summary>
        /// Misses are counted per result LocalId in memory only, so the counts start over with a
        /// new service instance.
        /// </summary>
        private readonly ConcurrentDictionary<int, int> _reimportAttempts = new ConcurrentDictionary<int, int>();

        // Sonuc medyasinin indirme (PullCompleted) handler kayitlari: ayni medya icin ikinci handler eklenmesini onler.
        private List<MediaBindRecord> mediaJunctionRecords = new List<MediaBindRecord>();

        // Cloud id'si henuz olmayan girdi medyalari icin SyncCompleted handler kayitlari: senkron bittiginde result gercek cloud id'ye baglanir.
        private List<MediaBindRecord> mediaPushJunctionRecords = new List<MediaBindRecord>();

        protected BaseMediaTransformerResultService(IMediaProcessorService mediaProcessorService)
        {
            _mediaProcessorService = mediaProcessorService;
        }

        public abstract MediaTransformerResultRepository<TResult, TResultDto, TRunRequest, TResultCode, TInput, TDataDto> ResultRepository { get; }
        public abstract TResultCode NotFoundResultCode { get; }
        public abstract TResultCode SuccessResultCode { get; }

        /// <summary>Yeni bir result kaydini Pending durumunda olusturup veritabanina ekler.</summary>
        public TResult GenerateResult(int captureLocalId)
        {
            var result = new TResult
            {
                CaptureResultLocalId = captureLocalId,
                ProcessStatus = ProcessLocalResultStatus.Initialized,
                GeneratedTime = DateTime.UtcNow,
                UpdatedTime = DateTime.UtcNow,
            };
            // The result is stored before any input is bound, because the push handler looks it up
            // by LocalId and skips ids it cannot find.
            ResultRepository.Insert(result);
            return result;
        }

        public void SetRequest(TResult result, TRunRequest request)
        {
            result.SetRequest(request);
            ResultRepository.Update(result);
        }

        /// <summary>
        /// Girdi medyasini result'a baglar. Medya cloud'da varsa cloud id hemen yazilir;
        /// yoksa senkron degisimi dinlenir ve gercek cloud id geldiginde result ona baglanir.
        /// </summary>
        public void SetInputImage(TResult result, MediaLocalEntity media)
        {
            // Null media leaves the result untouched and unsaved.
            if (media == null) return;

            //Lokal Id;
            result.InputMediaLocalId = media.LocalId;

            if (media.IsCloudObjectExist)
            {
                result.SetInputImage(media.CloudId);
            }
            else
            {
                // Until the sync handler fires, the result has a local input id but no input cloud
                // id.
                AttachMediaPushSyncHandler(media, result.LocalId);
            }

            ResultRepository.Update(result);
        }

        /// <summary>Girdi medyasinin cloud id'si zaten bilindiginde result'a dogrudan baglar.</summary>
        public void SetInputCloudId(TResult result, string cloudId)
        {
            result.SetInputImage(cloudId);
            ResultRepository.Update(result);
        }

        /// <summary>Istek ve girdi cloud id'si hazirsa result'u baslatilmaya hazir olarak isaretler. <paramref name="onCompleted"/> islem tamamlandiginda (basarili ya da basarisiz) cagrilir.</summary>
        public void RunResult(TResult result, Action<TResult> onCompleted)
        {
            // Without a request or an input cloud id this silently does nothing: no handler is
            // attached, the status is unchanged and onCompleted is never called.
            if (result.Request == null || string.IsNullOrEmpty(result.Request.InputImageCloudId))
                return;

            if (onCompleted != null)
            {
                EventHandler handler = null;
                // The handler stays subscribed to this result object, and each call adds another
                // subscription.
                handler = (sender, e) =>
                {
                    onCompleted(result);
                };
                result.ProcessCompleted += handler;
            }

            result.SetAsReadyToStart();
            ResultRepository.Update(result);
        }

        /// <summary>
        /// Sonuc tamamlandiginda sonucun olusturulan medya kaydinin gercekten yerelde var oldugunu kontrol eder:
        /// - Onceden tamamlanmissa atlar.
        /// - Medya cloud id'si Empty ise kapatir (cloud'da bos donmus).
        /// - Medya lokal kaydi yok ise ProcessResultGet'a alir; deneme limiti asilirsa kapatir.
        /// - Lokalde kayit var ama PushedToServer degilse beklemede kalir.
        /// - Kayit PushedToServer ise sonucu tamamlanmis olarak isaretler.
        /// </summary>
        public void CheckResultMediaExist(int localId)
        {
            var entity = ResultRepository.GetById(localId);
            if (entity == null) return;
            CheckResultMediaExist(entity);
        }

        public void CheckResultMediaExist(TResult entity)
        {
            // Completed results are never re-checked, so a late download cannot reopen a result
            // already closed as not found.
            if (entity.ProcessStatus == ProcessLocalResultStatus.Completed)
                return;

            if (string.IsNullOrEmpty(entity.ResultMediaCloudId))
            {
                CloseAsNotFound(entity, "bos sonuc medyasi (sunucu basarili dedi, medya yok)");
                return;
            }

            var mediaInfo = _mediaProcessorService.GetByCloudId(entity.ResultMediaCloudId);

            if (!mediaInfo.Success)
            {
                // Yerel medya kaydi yok: indirme beklenir; deneme limiti asilirsa sonuc kapatilir.
                int attempts = _reimportAttempts.AddOrUpdate(entity.LocalId, 1, (_, n) => n + 1);

                if (attempts > MaxReimportAttempts)
                {
                    _reimportAttempts.TryRemove(entity.LocalId, out _);
                    CloseAsNotFound(entity, $"sonuc medyasi {MaxReimportAttempts} denemede de indirilemedi cid={entity.ResultMediaCloudId}");
                    return;
                }

                Trace.WriteLine($"[RESULTPULL] {typeof(TResult).Name} result={entity.LocalId} yerel medya kaydi yok -> indirme yeniden isteniyor (deneme {attempts}/{MaxReimportAttempts}) cid={entity.ResultMediaCloudId}");
                entity.ProcessStatus = ProcessLocalResultStatus.ProcessResultGet;
                ResultRepository.Update(entity, true);
                return;
            }

            // A found record clears the counter, so only consecutive misses count toward the
            // limit.
            _reimportAttempts.TryRemove(entity.LocalId, out _);
            var media = mediaInfo.ResponseObject;

            // Yerel kayit var ama aktarim henuz tamamlanmadi: beklemede kal.
            if (media.CurrentSyncStatus != SyncStatus.Synced)
                return;

            // These are set before MarkAsCompleted so they are saved together with the completed
            // state.
            entity.ResultMediaLocalId = media.LocalId;
            entity.ResultCode = SuccessResultCode;
            ResultRepository.MarkAsCompleted(entity);

            Trace.WriteLine($"[RESULTPULL] {typeof(TResult).Name} delivered result={entity.LocalId} media={media.LocalId}");
        }

        /// <summary>Sonucu "bulunamadi" ile kapatir ve islem takibini sonlandirir (hic sonsuz bekleme olmasin).</summary>
        private void CloseAsNotFound(TResult entity, string reason)
        {
            entity.ProcessStatus = ProcessLocalResultStatus.Completed;
            entity.ResultCode = NotFoundResultCode;
            ResultRepository.MarkAsCompleted(entity);

            Trace.WriteLine($"[RESULTPULL] {typeof(TResult).Name} result={entity.LocalId} KAPATILDI (teslim edilemedi): {reason}");
        }

        /// <summary>Sonuc medyasinin yerelde var olup olmadigini ve senkron durumunu log icin ozetler.</summary>
        public string DescribeResultMedia(TResult entity)
        {
            if (string.IsNullOrEmpty(entity.ResultMediaCloudId))
                return "media=empty-cloud-id";

            var mediaInfo = _mediaProcessorService.GetByCloudId(entity.ResultMediaCloudId);
            if (!mediaInfo.Success || mediaInfo.ResponseObject == null)
                return "media=missing";

            var media = mediaInfo.ResponseObject;
            return $"media={media.LocalId} sync={media.CurrentSyncStatus} path={(string.IsNullOrEmpty(media.LocalPath) ? "empty" : "set")}";
        }

        /// <summary>IMediaProcessorService.ImportFromCloudByCloudIdAsync cagrilarini sarar; basariliysa medya icin bir PullCompleted handler'i ekler ki indirme tamamlaninca sonuc yeniden kontrol edilsin.</summary>
        public async Task<RepositoryResponse<MediaLocalEntity>> ImportResultMediaFromCloud(TResult entity)
        {
            // On failure the response is returned as is and no handler is attached, so nothing
            // rechecks this result.
            var response = await _mediaProcessorService.ImportFromCloudByCloudIdAsync(entity.ResultMediaCloudId, true, true);

            if (!response.Success)
            {
                return response;
            }

            AttachMediaDownloadSyncHandler(response.ResponseObject, entity.LocalId);
            return response;
        }

        /// <summary>Verilen sonuc id'leri icin basarili ya da henuz tamamlanmamis sonuclarin harcadigi toplam krediyi verir.</summary>
        public float GetTotalConsumedCreditsByIds(List<int> resultIds)
        {
            // Completed failures are excluded, and pending results still count. Example: credits
            // 2, 3 and 5, where the 3 belongs to a completed failure, give 7.
            return ResultRepository.GetListByIds(resultIds)
                .Where(f => f.IsSuccess || !f.Completed)
                .Sum(f => f.CreditsConsumed);
        }

        /// <summary>Sonuc medyasi kalici olarak silindiginde ilgili sonucu "bulunamadi" olarak kapatir.</summary>
        protected void OnMediaPermanentlyDeleted(string cloudId)
        {
            // An empty id, or a cloud id with no matching result, is ignored.
            if (string.IsNullOrEmpty(cloudId)) return;
            var entity = ResultRepository.GetByResultCloudId(cloudId);
            if (entity == null) return;
            entity.ProcessStatus = ProcessLocalResultStatus.Completed;
            entity.ResultCode = NotFoundResultCode;
            ResultRepository.Update(entity);
        }

        private bool IsAttached(int whiteLabelLocalId, MediaType type, int mediaLocalId)
        {
            return mediaJunctionRecords.Exists(x => x.EntityLocalId == whiteLabelLocalId && x.MediaLocalId == mediaLocalId && x.Type == type);
        }

        private void AttachMediaDownloadSyncHandler(MediaLocalEntity media, int entityLocalId)
        {
            // Sonuc bu arada silindiyse handler eklenmez.
            if (ResultRepository.GetById(entityLocalId) == null) return;

            // If the media already has a local path, the result is checked at once and no handler
            // is attached.
            if (!string.IsNullOrEmpty(media.LocalPath))
            {
                CheckResultMediaExist(entityLocalId);
                return; // dosya zaten belli, hemen kontrol et.
            }

            // Entries are keyed by result id, media id and media type, so one media never gets two
            // handlers for the same result.
            if (IsAttached(entityLocalId, media.MediaType, media.LocalId))
                return;

            EventHandler handler = null;

            handler = (sender, e) =>
            {
                var mediaObj = sender as MediaLocalEntity;

                // Pull events whose sender has no local path are ignored, and the handler stays
                // subscribed until one arrives that has a path.
                if (mediaObj != null && !string.IsNullOrEmpty(mediaObj.LocalPath))
                {
                    mediaObj.PullCompleted -= handler;

                    // The record is dropped so that a later import can attach again.
                    mediaJunctionRecords.RemoveAll(x => x.EntityLocalId == entityLocalId && x.MediaLocalId == media.LocalId && x.Type == media.MediaType);

                    CheckResultMediaExist(entityLocalId);
                }
            };

            mediaJunctionRecords.Add(new MediaBindRecord(entityLocalId, media.MediaType, media.LocalId));

            media.PullCompleted += handler;
        }

        private bool IsPushAttached(int whiteLabelLocalId, MediaType type, int mediaLocalId)
        {
            return mediaPushJunctionRecords.Exists(x => x.EntityLocalId == whiteLabelLocalId && x.MediaLocalId == mediaLocalId && x.Type == type);
        }

        /// <summary>
        /// Cloud id'si henuz olmayan bir girdi medyasi icin senkron handler'i ekler:
        /// sync bittiginde result medyanin cloud id'sine baglanir. Ayni medya icin ikinci handler eklenmez.
        /// </summary>
        private void AttachMediaPushSyncHandler(MediaLocalEntity media, int entityLocalId)
        {
            if (ResultRepository.GetById(entityLocalId) == null) return;

            if (media.IsCloudObjectExist)
            {
                SetMediaCloudId(entityLocalId, media);
                return;
            }

            if (IsPushAttached(entityLocalId, media.MediaType, media.LocalId))
                return;

            EventHandler handler = null;

            handler = (sender, e) =>
            {
                var mediaObj = sender as MediaLocalEntity;

                // SetMediaCloudId writes whatever cloud id the sender holds when the event fires.
                if (mediaObj != null && !string.IsNullOrEmpty(mediaObj.LocalPath))
                {
                    media.SyncCompleted -= handler;

                    mediaPushJunctionRecords.RemoveAll(x => x.EntityLocalId == entityLocalId && x.MediaLocalId == media.LocalId && x.Type == media.MediaType);

                    SetMediaCloudId(entityLocalId, mediaObj);
                }
            };

            mediaPushJunctionRecords.Add(new MediaBindRecord(entityLocalId, media.MediaType, media.LocalId));

            media.SyncCompleted += handler;
        }

        private void SetMediaCloudId(int entityLocalId, MediaLocalEntity media)
        {
            // The result is re-read by id, so the stored copy is the one updated, and a deleted
            // result is skipped.
            var entity = ResultRepository.GetById(entityLocalId);
            if (entity == null) return;
            entity.SetInputImage(media.CloudId);
            ResultRepository.Update(entity);
        }
    }
}
