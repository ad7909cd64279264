/*
 * Turns user drawings, drawn-over videos and extra frame sequences into entries in the current
 * session's result media list, and filters processor events that belong to sessions no longer on
 * screen. Each public save method snapshots _currentSession, renders or imports the media off the
 * calling thread, edits ResultMedias under _lockObject, then persists the session and raises
 * ResultRenderCompleted plus a gallery refresh. The headline result is kept as the last list
 * entry, so extra media is inserted just before it, while drawn results either replace an entry in
 * place or are appended. CloudId is filled later by a one-shot SyncCompleted handler, or at once
 * if the media already exists in the cloud.
 */
using System;
using System.Linq;
using System.IO;
using System.ComponentModel;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.TemplateManagementLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using Microsoft.Extensions.DependencyInjection;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Models;
using System.Runtime.CompilerServices;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Enums;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Extensions;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.AudioProcessorLibrary.Models;


namespace GalriVio.Client.SessionManagementLibrary.Services
{
    public partial class SessionManagerService : IReferenceOwner, 
        INotifyPropertyChanged,
        ISessionSyncHost,
        ISessionJobBoard,
        ITemplateSelectionSession,
        IPaymentSession
    {
        /// <summary>
        /// Olayı ateşleyen oturum ekranda olan oturum değilse (kullanıcı oraya dönmeden
        /// oturum arka planda biterse) olay yutulur.
        /// </summary>
        private bool IsEventForCurrentSession(SessionResultEntity e, string eventName)
        {
            // Matches only by LocalId against the on-screen session id, so a null event argument
            // never counts as current and is always swallowed.
            if (e is not null && e.LocalId == _sessionLocalId)
            {
                return true;
            }

            // Logs the swallowed event; when no session is on screen the id prints as the
            // placeholder text instead of an empty value.
            System.Diagnostics.Trace.WriteLine(
                $"[SessionLifecycle] {eventName} YUTULDU: olay oturumu={e?.LocalId} ekrandaki oturum={_sessionLocalId?.ToString() ?? "<yok>"} (arka planda biten eski oturum)");
            return false;
        }

        #region Kullanıcı çizimi

        /// <summary>
        /// Kullanıcının canvas üzerinde çizdiği görseli sonuç olarak kaydeder.
        ///
        /// replaceImageLocalId > 0: Listede o sonucu taşıyan kayıt, AYNI POZİSYONDA
        /// yeni görselle güncellenir.
        /// replaceImageLocalId == 0 (veya eşleşme yoksa): Yeni sonuç listenin sonuna eklenir.
        ///
        /// Oturumun ResultCode'u başarılı olarak işaretlenir.
        /// </summary>
        /// <returns>Oluşturulan medyanın LocalId'si. Hata olursa 0.</returns>
        public Task<int> SaveDrawnResultAsync(byte[] pngBytes, int replaceImageLocalId = 0)
            => SaveResultImageCoreAsync(pngBytes, replaceImageLocalId, beforeHeadline: false, excludeFromPrint: false);

        /// <summary>
        /// Ek fotoğrafı sonuç listesine headline'ın ÖNÜNE ekler. Oturumun ResultCode'una
        /// dokunmaz.
        /// </summary>
        public Task<int> AddExtraResultImageAsync(byte[] pngBytes, bool excludeFromPrint = true)
            => SaveResultImageCoreAsync(pngBytes, replaceImageLocalId: 0, beforeHeadline: true, excludeFromPrint);

        /// <summary>
        /// PNG'yi içeri alır ve oturumun sonuç medyalarına ekler ya da var olan kaydın yerine koyar.
        /// </summary>
        /// <param name="pngBytes">Kaydedilecek PNG.</param>
        /// <param name="replaceImageLocalId">&gt; 0 ise listede bu LocalId'ye sahip kayıt güncellenir.</param>
        /// <param name="beforeHeadline">true ise yeni kayıt headline'ın önüne eklenir ve ResultCode değişmez.</param>
        /// <param name="excludeFromPrint">Yeni kaydın baskıdan hariç tutulup tutulmayacağı.</param>
        private async Task<int> SaveResultImageCoreAsync(byte[] pngBytes, int replaceImageLocalId, bool beforeHeadline, bool excludeFromPrint)
        {
            // A return value of 0 is the failure signal for every caller, so empty input, a
            // missing session, or a failed import all end here without touching the list.
            if (pngBytes == null || pngBytes.Length == 0) { return 0; }

            // Copying _currentSession into a local keeps the whole save, including the later sync
            // callback, bound to this session even if the field changes during the await.
            var session = _currentSession;
            if (session == null) { return 0; }
            if (session.ResultMedias == null) { return 0; }

            // Decoding and storing the PNG runs on the thread pool so the caller's thread is not
            // held during the import.
            ImportImageResult importRes =
                await Task.Run(() => _imageService.ImportImageFromData(pngBytes, null));

            if (importRes == null || !importRes.Success || importRes.Image == null) { return 0; }

            ImageLocalEntity image = importRes.Image;

            // Falls back to 1.33 when either dimension is zero, so a zero-size image still gets a
            // usable ratio.
            double aspect = image.Width > 0 && image.Height > 0 ? image.AspectRatio : 1.33;

            // All edits to ResultMedias happen under _lockObject, since other code in this class
            // may read or change the same list.
            lock (_lockObject)
            {
                // Replacement is only attempted for a positive id; with duplicate ids the last
                // matching entry is the one changed, and no match falls through to insert or
                // append.
                var existing = replaceImageLocalId > 0
                    ? session.ResultMedias.LastOrDefault(x => x.LocalId == replaceImageLocalId)
                    : null;
                if (existing != null)
                {
                    // Overwriting the fields keeps the entry at its list position; CloudId is
                    // cleared because the new image has not been synced yet and is refilled by the
                    // sync callback.
                    existing.LocalId = image.LocalId;
                    existing.MediaType = MediaType.Image;
                    existing.AspectRatio = aspect;
                    existing.CloudId = null;
                }
                else if (beforeHeadline)
                {
                    // Headline listenin sonunda tutulur; onun önüne ekle.
                    int insertAt = Math.Max(0, session.ResultMedias.Count - 1);
                    // Example: list [A, B, H] has Count 3, so insertAt is 2 and the result is [A,
                    // B, X, H]; on an empty list Math.Max keeps the index at 0.
                    session.ResultMedias.Insert(insertAt, new SessionResultMediaInfo
                    {
                        LocalId = image.LocalId,
                        MediaType = MediaType.Image,
                        AspectRatio = aspect,
                        ExcludeFromPrint = excludeFromPrint
                    });
                }
                else
                {
                    // A plain drawn result with no replacement target goes to the end, after the
                    // current headline.
                    session.ResultMedias.Add(new SessionResultMediaInfo
                    {
                        LocalId = image.LocalId,
                        MediaType = MediaType.Image,
                        AspectRatio = aspect,
                        ExcludeFromPrint = excludeFromPrint
                    });
                }
            }

            // Only drawn results mark the session successful; extra images leave ResultCode as it
            // was.
            if (!beforeHeadline)
            {
                session.ResultCode = SessionResultCode.Success;
            }
            // The session is persisted now with the local id, before any cloud id is known.
            _sessionRepository.Update(session, skipChangeTracking: true);

            // If the image is not in the cloud yet, the handler waits for SyncCompleted and
            // detaches itself on first call, so it runs at most once; declaring it as null first
            // lets the lambda refer to itself.
            if (!image.IsCloudObjectExist)
            {
                EventHandler handler = null;
                handler = (s, ev) =>
                {
                    image.SyncCompleted -= handler;
                    OnDrawnImageSyncCompleted(session, image, markSuccess: !beforeHeadline);
                };
                image.SyncCompleted += handler;
            }
            else
            {
                // Already-synced images get their CloudId copied immediately instead of waiting
                // for an event.
                OnDrawnImageSyncCompleted(session, image, markSuccess: !beforeHeadline);
            }
            // Görseli öncelikli bırak
            if (!image.HighPriority)
            {
                // Flags the image as high priority and saves that flag only when it was not
                // already set.
                image.HighPriority = true;
                _imageService.Repository.Update(image, true);
            }

            // Listeners are told about the new result before the gallery for this session is asked
            // to refresh.
            ResultRenderCompleted?.Invoke(this, session);
            RequestUpdateGalleryList(session.LocalId);

            // Returns the LocalId of the newly imported image, which is also the id now stored in
            // the replaced entry.
            return image.LocalId;
        }

        /// <summary>
        /// Görsel buluta eşitlenince sonuç medyasının CloudId'sini günceller.
        /// </summary>
        private void OnDrawnImageSyncCompleted(SessionResultEntity session, ImageLocalEntity image, bool markSuccess = true)
        {
            // Looks up the entry by the new media's LocalId; if that entry was replaced or removed
            // before sync finished, nothing is updated.
            var media = session.ResultMedias.LastOrDefault(x => x.LocalId == image.LocalId);
            if (media == null) return;
            media.CloudId = image.CloudId;

            // markSuccess is false when the image was added as an extra, so a late sync never sets
            // ResultCode for extras.
            if (markSuccess)
            {
                session.ResultCode = SessionResultCode.Success;
            }
            _sessionRepository.Update(session, skipChangeTracking: true);
            // The session's sync-completed notification is raised only after the cloud id has been
            // stored and saved.
            session.InvokeResultMediaSyncCompleted();
        }

        /// <summary>
        /// Çizilmiş strokes overlay'ini orijinal videonun üzerine bindirip yeni bir video olarak kaydeder.
        /// </summary>
        /// <param name="strokesPngBytes">Sadece strokes İÇEREN şeffaf arkaplanlı PNG.</param>
        /// <param name="targetVideoLocalId">Strokes'ların üzerine bindirileceği orijinal videonun LocalId'si.</param>
        /// <param name="replaceResultLocalId">&gt; 0 ise: O sonucun yerine çizilmiş yeni sonuç olarak kayıt eder aksi halde yeni bir sonuç olarak tam sona ekler.</param>
        public async Task<int> SaveDrawnVideoResultAsync(
            byte[] strokesPngBytes, int targetVideoLocalId, int replaceResultLocalId = 0)
        {
            // Rejects empty strokes data and non-positive target ids up front, returning 0 like
            // the image path.
            if (strokesPngBytes == null || strokesPngBytes.Length == 0) return 0;
            if (targetVideoLocalId <= 0) return 0;

            var session = _currentSession;
            if (session?.ResultMedias == null) return 0;

            // The original video must be in the repository and have a local file, since overlaying
            // reads from that path.
            var originalVideo = _videoService.Repository.GetById(targetVideoLocalId);
            if (originalVideo == null || string.IsNullOrEmpty(originalVideo.LocalPath)) return 0;

            // The whole overlay, audio, optimize and import chain runs on the thread pool and
            // yields null on any failure.
            var newVideo = await Task.Run(() =>
                RenderDrawnVideo(originalVideo, strokesPngBytes));
            if (newVideo == null) return 0;

            // Ratio here is height over width, e.g. 1080x1920 gives 1920/1080 ≈ 1.78; a zero
            // dimension falls back to 1.33.
            double aspect = newVideo.Width > 0 && newVideo.Height > 0
                ? (double)newVideo.Height / newVideo.Width : 1.33;

            lock (_lockObject)
            {
                // Same replacement rule as images: positive id, last match wins, no match appends
                // at the end.
                var existing = replaceResultLocalId > 0
                    ? session.ResultMedias.LastOrDefault(x => x.LocalId == replaceResultLocalId)
                    : null;
                if (existing != null)
                {
                    existing.LocalId = newVideo.LocalId;
                    existing.MediaType = MediaType.Video;
                    existing.AspectRatio = aspect;
                    existing.CloudId = null;
                }
                else
                {
                    session.ResultMedias.Add(new SessionResultMediaInfo
                    {
                        LocalId = newVideo.LocalId,
                        MediaType = MediaType.Video,
                        AspectRatio = aspect
                    });
                }
            }

            // Çizilmiş sonuç tamamlandı.
            session.ResultCode = SessionResultCode.Success;
            // A drawn video always marks the session successful before the session is saved.
            _sessionRepository.Update(session, skipChangeTracking: true);

            // Same one-shot SyncCompleted pattern as images, with markSuccess left at its default
            // of true.
            if (!newVideo.IsCloudObjectExist)
            {
                EventHandler handler = null;
                handler = (s, ev) =>
                {
                    newVideo.SyncCompleted -= handler;
                    OnDrawnVideoSyncCompleted(session, newVideo);
                };
                newVideo.SyncCompleted += handler;
            }
            else
            {
                OnDrawnVideoSyncCompleted(session, newVideo);
            }

            // Notifies listeners and refreshes the gallery after the list and ResultCode are
            // saved.
            ResultRenderCompleted?.Invoke(this, session);
            RequestUpdateGalleryList(session.LocalId);

            // Returns the LocalId of the re-imported video, not the id of the original video.
            return newVideo.LocalId;
        }

        /// <summary>
        /// 1) strokes PNG'ini içeri al,
        /// 2) OverlayImageOnVideo ile orijinal videonun boyutunda üzerine bindir,
        /// 3) AddMusic ile orijinal videonun sesini ekle (başarısızsa sessiz hali kullanılır),
        /// 4) Ayarlardaki codec ve kalite profiline göre Optimize et,
        /// 5) Optimize edilmiş dosya yoksa overlay'lenmiş dosyayı kullan,
        /// 6) _videoService.ImportMediaFromData ile yeniden içeri al ve öncelikli işaretle.
        /// </summary>
        private VideoLocalEntity RenderDrawnVideo(
            VideoLocalEntity originalVideo, byte[] strokesPngBytes)
        {
            try
            {
                // The strokes PNG is stored as an image entity first so the overlay step has a
                // file path to read.
                var strokesImport = _imageService.ImportImageFromData(strokesPngBytes, null);
                if (strokesImport == null || !strokesImport.Success || strokesImport.Image == null)
                {
                    return null;
                }

                // Unknown dimensions default to a 1080x1920 portrait frame; these values size the
                // overlay and the output.
                int width = originalVideo.Width > 0 ? (int)originalVideo.Width : 1080;
                int height = originalVideo.Height > 0 ? (int)originalVideo.Height : 1920;

                string outputBase = _videoService.Repository.LocalStoragePath;

                // Each intermediate file gets a unique name from a GUID in "N" format (32 hex
                // digits, no dashes) in the video repository's storage folder.
                string videoPath = Path.Combine(outputBase, Guid.NewGuid().ToString("N") + ".mkv");

                // The strokes image is placed at 0,0 and sized to the full frame, so it covers the
                // whole video.
                var overlayResult = _videoService.OverlayImageOnVideo(
                    originalVideo.LocalPath,
                    strokesImport.Image.LocalPath,
                    videoPath,
                    0, 0, width, height, MediaDisplayMode.Real, width, height);

                if (overlayResult == null || !overlayResult.Success || string.IsNullOrEmpty(overlayResult.FilePath))
                {
                    return null;
                }

                string renderedPath = overlayResult.FilePath;
                // Adding audio from the original video is best effort: a failed result or any
                // exception leaves renderedPath on the silent overlay file.
                try
                {
                    string withMusic = Path.Combine(outputBase, Guid.NewGuid().ToString("N") + ".mkv");
                    var audioResult = _videoService.AddMusic(overlayResult.FilePath, originalVideo.LocalPath, withMusic);
                    if (audioResult != null && audioResult.Success && !string.IsNullOrEmpty(audioResult.FilePath))
                    {
                        renderedPath = audioResult.FilePath;
                    }
                }
                catch
                {
                }

                // Normalizes the codec setting: "HEVC" becomes "hevc", while null or any other
                // value such as "vp9" becomes "h264".
                string outputCodec = (_settingsService.GetValue<string>("OutputCodec") ?? "h264").ToLowerInvariant();
                if (outputCodec != "hevc") outputCodec = "h264";
                // Normalizes the quality profile the same way: only "high" stays, everything else
                // including null becomes "low".
                string qualityProfile = (_settingsService.GetValue<string>("OutputQualityProfile") ?? "low").ToLowerInvariant();
                if (qualityProfile != "high") qualityProfile = "low";

                // CRF ve preset, codec ile kalite profiline göre seçilir.
                int optimizeCrf = outputCodec switch
                {
                    "h264" when qualityProfile == "low" => 23,
                    "h264" => 18,
                    "hevc" when qualityProfile == "low" => 28,
                    "hevc" => 22,
                    _ => 23
                };
                // The CRF table gives h264 low 23, h264 high 18, hevc low 28, hevc high 22, so
                // high quality lowers CRF by 5 or 6; the preset is "medium" for high and
                // "veryfast" for low.
                string optimizePreset = qualityProfile == "high" ? "medium" : "veryfast";

                string optimizedPath = Path.Combine(outputBase, Guid.NewGuid().ToString("N") + ".mp4");
                // Optimizes the file with audio if that step worked, otherwise the silent overlay,
                // writing a new GUID-named .mp4.
                var optimizeResult = _videoService.Optimize(renderedPath, optimizedPath, optimizeCrf, optimizePreset, true, outputCodec, false);
                // If optimizing fails, the raw overlay output is used instead of giving up.
                string videoPathToUse = optimizeResult != null && optimizeResult.Success && !string.IsNullOrEmpty(optimizeResult.FilePath)
                    ? optimizeResult.FilePath
                    : overlayResult.FilePath;

                // Virtual paths are rejected because the next step reads the file's bytes from
                // disk.
                if (string.IsNullOrEmpty(videoPathToUse) || _videoService.IsVirtualPath(videoPathToUse))
                {
                    return null;
                }

                // The final file is read back and imported from bytes, so the resulting entity is
                // created by the video service's own import.
                byte[] videoBytes = FileManagementLibrary.Helpers.FileHelper.ReadAllBytes(videoPathToUse);
                if (videoBytes == null || videoBytes.Length == 0)
                {
                    return null;
                }

                ImportMediaResult importResult = _videoService.ImportMediaFromData(videoBytes);
                // Success requires the imported media to be a VideoLocalEntity; any other media
                // type counts as failure.
                if (importResult != null && importResult.Success && importResult.Media is VideoLocalEntity savedVideo)
                {
                    // The high-priority flag is saved to the repository before the entity is
                    // returned.
                    savedVideo.HighPriority = true;
                    _videoService.Repository.Update(savedVideo, false);
                    return savedVideo;
                }

                return null;
            }
            catch (Exception)
            {
                // Any exception in the chain returns null, which the public method turns into a 0
                // result.
                return null;
            }
        }

        /// <summary>
        /// Verilen kareleri belirtilen kare hızıyla video olarak kaydeder ve sonuç
        /// listesine headline'ın ÖNÜNE ekler. Oturumun ResultCode'una dokunulmaz.
        /// </summary>
        public async Task<int> AddExtraResultVideoAsync(
            IReadOnlyList<string> framePaths,
            double framesPerSecond = 30d,
            bool excludeFromPrint = true)
        {
            // Rejects an empty frame list and a frame rate that is zero, negative, NaN or
            // infinite, e.g. fps = 0 or double.NaN returns 0.
            if (framePaths == null || framePaths.Count == 0) return 0;
            if (framesPerSecond <= 0 || double.IsNaN(framesPerSecond) || double.IsInfinity(framesPerSecond)) return 0;

            var session = _currentSession;
            // Needs a current session with a result list; the session is captured once for the
            // whole call.
            if (session?.ResultMedias == null) return 0;

            // The stopwatch only feeds the render time written to the trace log below.
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var newVideo = await Task.Run(() => RenderFramesVideo(framePaths, framesPerSecond));
            if (newVideo == null)
            {
                // A failed render is logged with frame count, frame rate and session id before
                // returning 0.
                System.Diagnostics.Trace.WriteLine(
                    $"[EXTRAVIDEO] uretim BASARISIZ frames={framePaths.Count} fps={framesPerSecond:0.##} session={session.LocalId}");
                return 0;
            }

            // Same height-over-width ratio and 1.33 fallback as the drawn video path.
            double aspect = newVideo.Width > 0 && newVideo.Height > 0
                ? (double)newVideo.Height / newVideo.Width : 1.33;

            lock (_lockObject)
            {
                // Headline listenin sonunda tutulur; onun önüne ekle.
                int insertAt = Math.Max(0, session.ResultMedias.Count - 1);
                // Extra videos always go just before the last entry, taking the ratio computed
                // above and the caller's print exclusion flag.
                session.ResultMedias.Insert(insertAt, new SessionResultMediaInfo
                {
                    LocalId = newVideo.LocalId,
                    MediaType = MediaType.Video,
                    AspectRatio = aspect,
                    ExcludeFromPrint = excludeFromPrint
                });
            }

            // ResultCode'a dokunulmaz.
            _sessionRepository.Update(session, skipChangeTracking: true);

            // The sync callback is told not to mark success, so extra videos never change
            // ResultCode, even after syncing.
            if (!newVideo.IsCloudObjectExist)
            {
                EventHandler handler = null;
                handler = (s, ev) =>
                {
                    newVideo.SyncCompleted -= handler;
                    OnDrawnVideoSyncCompleted(session, newVideo, markSuccess: false);
                };
                newVideo.SyncCompleted += handler;
            }
            else
            {
                OnDrawnVideoSyncCompleted(session, newVideo, markSuccess: false);
            }

            ResultRenderCompleted?.Invoke(this, session);
            RequestUpdateGalleryList(session.LocalId);
            // The success trace records size, duration, render time and the new list count for
            // this session.
            System.Diagnostics.Trace.WriteLine(
                $"[EXTRAVIDEO] eklendi videoLocalId={newVideo.LocalId} frames={framePaths.Count} fps={framesPerSecond:0.##} {newVideo.Width}x{newVideo.Height} dur={newVideo.Duration.TotalSeconds:0.00}s size={newVideo.FileBytesSize} render={sw.ElapsedMilliseconds}ms " +
                $"session={session.LocalId} ResultMedias={session.ResultMedias.Count}");
            // Returns the LocalId of the imported video built from the frames.
            return newVideo.LocalId;
        }

        /// <summary>
        /// Kareleri verilen kare hızıyla videoya birleştirir, ayarlara göre optimize edip
        /// içeri alır.
        /// </summary>
        private VideoLocalEntity RenderFramesVideo(IReadOnlyList<string> framePaths, double framesPerSecond)
        {
            try
            {
                // Frames are joined in list order into a new .mkv at the requested frame rate.
                var mergeResult = _videoService.ImageSequenceToVideoAtFrameRate(framePaths,
                    Path.Combine(_videoService.Repository.LocalStoragePath,
                        Guid.NewGuid().ToString("N") + ".mkv"), framesPerSecond);

                // A failed merge or an empty output path stops here with null.
                if (mergeResult == null || !mergeResult.Success || string.IsNullOrEmpty(mergeResult.FilePath))
                {
                    return null;
                }

                // Codec and quality settings are normalized to h264/hevc and low/high exactly as
                // in the drawn video path.
                string outputCodec = (_settingsService.GetValue<string>("OutputCodec") ?? "h264").ToLowerInvariant();
                if (outputCodec != "hevc") outputCodec = "h264";
                string qualityProfile = (_settingsService.GetValue<string>("OutputQualityProfile") ?? "low").ToLowerInvariant();
                if (qualityProfile != "high") qualityProfile = "low";

                // CRF ve preset, codec ile kalite profiline göre seçilir.
                int optimizeCrf = outputCodec switch
                {
                    "h264" when qualityProfile == "high" => 18,
                    "hevc" when qualityProfile == "low" => 28,
                    "hevc" => 22,
                    _ => 23
                };
                // These arms give the same numbers as the drawn video table; h264 at low quality
                // reaches 23 through the default arm.
                string optimizePreset = qualityProfile == "high" ? "medium" : "veryfast";

                string optimizedPath = Path.Combine(_videoService.Repository.LocalStoragePath,
                    Guid.NewGuid().ToString("N") + ".mp4");
                // The optimized output is a new GUID-named .mp4 in the same storage folder as the
                // merged .mkv.
                var optimizeResult = _videoService.Optimize(mergeResult.FilePath, optimizedPath,
                    optimizeCrf, optimizePreset, true, outputCodec, true);

                // Optimize başarısızsa video üretilmez.
                if (optimizeResult == null || !optimizeResult.Success ||
                    string.IsNullOrEmpty(optimizeResult.FilePath) ||
                    _videoService.IsVirtualPath(optimizeResult.FilePath))
                {
                    return null;
                }

                // The optimized file is read back so it can be imported from bytes like the drawn
                // video.
                byte[] videoBytes = FileManagementLibrary.Helpers.FileHelper.ReadAllBytes(optimizeResult.FilePath);
                if (videoBytes == null || videoBytes.Length == 0)
                {
                    return null;
                }

                // Only a VideoLocalEntity result counts; it is flagged high priority and saved
                // before returning.
                ImportMediaResult importResult = _videoService.ImportMediaFromData(videoBytes);
                if (importResult != null && importResult.Success && importResult.Media is VideoLocalEntity savedVideo)
                {
                    savedVideo.HighPriority = true;
                    _videoService.Repository.Update(savedVideo, false);
                    return savedVideo;
                }

                return null;
            }
            catch (Exception ex)
            {
                // Exceptions are logged with type name and message, then reported to the caller as
                // null.
                System.Diagnostics.Trace.WriteLine(
                    $"[EXTRAVIDEO] RenderFramesVideo hata: {ex.GetType().Name}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Video counterpart of the image sync callback: copies CloudId, optionally marks success,
        /// saves, and raises the session's sync event; drawn videos pass true and extra videos pass
        /// false.
        /// </summary>
        private void OnDrawnVideoSyncCompleted(
            SessionResultEntity session, VideoLocalEntity video, bool markSuccess = true)
        {
            var media = session.ResultMedias.LastOrDefault(x => x.LocalId == video.LocalId);
            if (media == null) return;
            media.CloudId = video.CloudId;

            if (markSuccess)
            {
                session.ResultCode = SessionResultCode.Success;
            }
            _sessionRepository.Update(session, skipChangeTracking: true);
            session.InvokeResultMediaSyncCompleted();
        }

        #endregion

        /// <summary>
        /// Events for a stale session still refresh that session's gallery entry but are not
        /// forwarded; for the on-screen session the event is forwarded, the gallery refreshed, then
        /// auto print is checked.
        /// </summary>
        private async void _currentSessionProcessor_ResultRenderCompleted(object sender, SessionResultEntity e)
        {
            if (!IsEventForCurrentSession(e, "ResultRenderCompleted"))
            {
                if (e is not null) RequestUpdateGalleryList(e.LocalId);
                return;
            }

            ResultRenderCompleted?.Invoke(sender, e);
            RequestUpdateGalleryList(e.LocalId);

            // Auto print is only started for the session currently on screen.
            ManageAutoPrint();
        }

        /// <summary>
        /// Resolves the license manager from the service provider on first use and caches it; a
        /// null result is not cached, so it is looked up again next time.
        /// </summary>
        private IDeviceLicenseInfoManager LicenseManager => _licenseManager ??= _serviceProvider.GetService<IDeviceLicenseInfoManager>();
    }
}
