/*
 * Makes a drawing-preview video for a session result and adds it to that session. The line-art AI
 * runs on the input cloud image, the result is imported and read as bytes, and a local photo is
 * read if one is given. Frames are then rendered into a temporary folder and passed to the session
 * manager. The add happens only if the same session result is still current. Cloud and local ids
 * learned along the way go on every result. Failures other than cancellation come back as a
 * SketchVideoResult instead of an exception.
 */
using GalriVio.Client.AiEffectLibrary.Models.Entities;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SketchVideoLibrary.Exceptions;
using GalriVio.Client.SketchVideoLibrary.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.SketchVideoLibrary.Services
{
    /// <summary>
    /// Bir oturum sonucu için "çiziliyor" önizleme videosunu üretip o oturumun EK medyası
    /// olarak ekler. İptal dışındaki hatalar yutulur; sonuç <see cref="SketchVideoResult"/>'ta döner.
    /// </summary>
    public sealed class SketchVideoService
    {
        private readonly LineArtAiService lineArt;
        private readonly ImageProcessorLocalService imageProcessor;
        private readonly SessionManagerService sessions;
        private readonly ILogger _log;

        public SketchVideoService(LineArtAiService lineArtAi,
                                  ImageProcessorLocalService images,
                                  SessionManagerService sessions,
                                  ILogger<SketchVideoService>? log = null)
        {
            this.lineArt = lineArtAi;
            this.imageProcessor = images;
            this.sessions = sessions;
            // With no logger given, NullLogger drops all log calls, so _log can be used without
            // null checks.
            _log = log ?? (ILogger)NullLogger.Instance;
        }

        /// <summary>
        /// Tam boru hattı. Bkz. <seealso cref="SketchVideoRequest"/>. İptal dışında hiçbir başarısızlık
        /// (bulut görseli yok, AI reddi, indirme hatası, video kodlama hatası)
        /// çağırana istisna fırlatmaz — sonuç <see cref="SketchVideoResult"/>'ta döner.
        /// </summary>
        public async Task<SketchVideoResult> CreateForSessionAsync(SketchVideoRequest request, CancellationToken ct = default)
        {
            // Fail, the catch blocks and With all read these captured locals, so a failure result
            // carries whichever ids were already known.
            string? aiCloudId = null, lineArtCloudId = null;
            int lineArtLocalId = 0;

            SketchVideoResult Fail(string reason)
            {
                _log.LogWarning("[SketchVideo] {Reason} (session={Sn})", reason, request.SessionResultLocalId);
                return new SketchVideoResult { FailureReason = reason, AiEffectResultCloudId = aiCloudId, LineArtImageCloudId = lineArtCloudId, LineArtImageLocalId = lineArtLocalId };
            }

            try
            {
                // Checked before calling the AI, since the AI step needs the input image's cloud
                // id.
                if (string.IsNullOrWhiteSpace(request.InputImageCloudId))
                    return Fail("Girdi gorselinin cloudId'si yok — oturum medyasi henuz senkronlanmamis.");

                // 1) Line-art AI (iptale duyarlı; başarısızlık → istisna).
                AiEffectGenerateResultLocalEntity result =
                    await this.lineArt.RunAsync(request.InputImageCloudId, request.LineArt, ct).ConfigureAwait(false);
                aiCloudId = result.CloudId;
                lineArtCloudId = result.ResultMediaCloudId;
                if (string.IsNullOrWhiteSpace(lineArtCloudId))
                    return Fail("Line-art AI tamamlandi ama sonuc gorseli bildirilmedi.");

                // 2) Line-art görselini indir.
                ImportImageResult import =
                    await this.imageProcessor.ImportFromCloudByCloudIdAsync(lineArtCloudId, true, false).ConfigureAwait(false);
                // An import counts as usable only if it succeeded and came with a local file path;
                // otherwise its message, or "cevap yok", goes into the reason.
                if (import is null || !import.Success || import.Image is null || string.IsNullOrWhiteSpace(import.Image.LocalPath))
                    return Fail("Line-art gorseli indirilemedi: " + (import?.Message ?? "cevap yok"));
                lineArtLocalId = import.Image.LocalId;

                // 3) LocalId'lerden BAYTLARA geçiş (tip sınırı burada — render katmanı bilmez).
                byte[] lineArt = await File.ReadAllBytesAsync(import.Image.LocalPath, ct).ConfigureAwait(false);
                // The callback runs synchronously on this flow before rendering; its exceptions
                // are logged and ignored so they cannot stop the video.
                Action<byte[]>? ready = request.LineArtReady;
                if (ready != null)
                {
                    try
                    {
                        ready(lineArt);
                    }
                    catch (Exception cbEx)
                    {
                        _log.LogWarning(cbEx, "[SketchVideo] LineArtReady geri cagrisi hata verdi (session={Sn}).", request.SessionResultLocalId);
                    }
                }
                // Null when PhotoImageLocalId is 0 or less or its file is missing, which makes
                // rendering run without a photo.
                byte[]? photo = await ReadLocalImageAsync(request.PhotoImageLocalId, ct).ConfigureAwait(false);

                // 4) Render + oturuma ekle.
                SketchVideoResult r = await CreateFromLineArtAsync(
                    request.SessionResultLocalId, lineArt, photo,
                    request.Layout, request.Render, request.ExcludeFromPrint, ct).ConfigureAwait(false);
                // Adds the three ids from this flow to the render result; the other fields are
                // copied as they are.
                return With(r, aiCloudId, lineArtCloudId, lineArtLocalId);
            }
            catch (LineArtContentRejectedException rej)
            {
                _log.LogWarning("[SketchVideo] Line-art AI icerigi reddetti (session={Sn}): {Msg}", request.SessionResultLocalId, rej.Message);
                // Only the AI result cloud id is reported here, plus ContentRejected set to true.
                return new SketchVideoResult { ContentRejected = true, FailureReason = rej.Message, AiEffectResultCloudId = aiCloudId };
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so the caller sees it instead of a failure result.
                throw; // iptal çağırana iletilir.
            }
            catch (Exception ex)
            {
                _log.LogWarning(ex, "[SketchVideo] Eskiz videosu uretilemedi (session={Sn}).", request.SessionResultLocalId);
                return new SketchVideoResult { FailureReason = ex.Message, AiEffectResultCloudId = aiCloudId, LineArtImageCloudId = lineArtCloudId, LineArtImageLocalId = lineArtLocalId };
            }
        }

        /// <summary>
        /// Hazır line-art + fotoğraftan render + oturuma ekleme (AI'sız yol). Oturum değişmişse
        /// video eklenmez; sonuç <see cref="SketchVideoResult.Success"/> ile değerlendirilir.
        /// Geçici kare klasörü her durumda silinir.
        /// </summary>
        public async Task<SketchVideoResult> CreateFromLineArtAsync(
            int sessionResultLocalId,
            byte[] lineArt,
            byte[]? photo,
            SketchVideoLayout? layout = null,
            SketchVideoRenderOptions? render = null,
            bool excludeFromPrint = true,
            CancellationToken ct = default)
        {
            // When render is null, the default instance's frame rate (30) is used for encoding.
            int fps = (render ?? new SketchVideoRenderOptions()).Fps;
            // Each call gets its own folder under the temp path, keyed by session id and a new
            // Guid, so parallel renders do not mix frames.
            string dir = Path.Combine(Path.GetTempPath(), "sketch-video", $"s{sessionResultLocalId}-{Guid.NewGuid():N}");
            try
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                // The token only stops the task from starting; once WriteFrames runs it gets no
                // token.
                int frames = await Task.Run(() => SketchVideoFrameRenderer.WriteFrames(lineArt, photo, dir, layout, render), ct).ConfigureAwait(false);
                long renderMs = sw.ElapsedMilliseconds;

                // The frame order comes from ordinal sorting of the file names that WriteFrames
                // wrote.
                List<string> framePaths = Directory.GetFiles(dir, "frame_*.png").OrderBy(x => x, StringComparer.Ordinal).ToList();

                // Oturum değişmiş mi (render sürerken kullanıcı yeni oturumu
                // başlatmış/seçmiş olabilir)? Eskiz videosu yanlış oturuma eklenmiş olurdu.
                var current = sessions.CurrentResult;
                // The rendered frames are added only if the session result that was requested is
                // still current.
                if (current is null || current.LocalId != sessionResultLocalId)
                {
                    _log.LogWarning("[SketchVideo] Oturum degismis — video EKLENMEDI (istek={Sn}, aktif={Cur}).",
                        sessionResultLocalId, current?.LocalId);
                    // The frames were rendered, but nothing was added; the finally block still
                    // deletes them.
                    return new SketchVideoResult { SessionChanged = true, FrameCount = frames, RenderMilliseconds = renderMs, FailureReason = "Oturum degisti; video eklenmedi." };
                }

                // A return value of 0 means the video was not added; the code below treats 0 as
                // failure.
                int videoId = await sessions.AddExtraResultVideoAsync(framePaths, fps, excludeFromPrint).ConfigureAwait(false);
                _log.LogInformation("[SketchVideo] Video eklendi: session={Sn} foto={Photo} kare={Frames} uretim={Render} ms toplam={Total} ms medya={Id}{Fail}",
                    sessionResultLocalId, photo is not null, frames, renderMs, sw.ElapsedMilliseconds, videoId,
                    videoId == 0 ? " (BASARISIZ: 0 dondu — kodlayici kayitli mi? AddVideoRenderServices)" : "");
                return new SketchVideoResult {
                    Success = videoId > 0,
                    VideoLocalId = videoId,
                    FrameCount = frames,
                    RenderMilliseconds = renderMs,
                    FailureReason = videoId > 0 ? null : "AddExtraResultVideoAsync 0 dondu (video kodlanamadi ya da eklenemedi)."
                };
            }
            finally
            {
                // Cleanup runs on success, early return, exception and cancellation; a failed
                // delete is logged and does not replace the result.
                try { if (Directory.Exists(dir)) Directory.Delete(dir, recursive: true); }
                catch (Exception ex) { _log.LogWarning("[SketchVideo] Kare klasoru silinemedi ({Dir}): {Msg}", dir, ex.Message); }
            }
        }

        /// <summary>
        /// LocalId -> dosya yolu -> tüm baytlar. Kayıt ya da dosya yoksa null.
        /// </summary>
        public async Task<byte[]?> ReadLocalImageAsync(int imageLocalId, CancellationToken ct = default)
        {
            // Ids of 0 or less mean no image, so the repository is never queried.
            if (imageLocalId <= 0) return null;
            // A record that is not a FileLocalEntity, or has no path, gives null just like a
            // missing file.
            string? path = (this.imageProcessor.Repository.GetById(imageLocalId) as GalriVio.Client.FileManagementLibrary.Models.Entities.FileLocalEntity)?.LocalPath;
            return !string.IsNullOrWhiteSpace(path) && File.Exists(path)
                ? await File.ReadAllBytesAsync(path, ct).ConfigureAwait(false)
                : null;
        }

        /// <summary>
        /// Result properties are init-only, so ids are added by building a new instance.
        /// </summary>
        private static SketchVideoResult With(SketchVideoResult r, string? aiCloudId, string? lineArtCloudId, int lineArtLocalId) => new()
        {
            Success = r.Success,
            VideoLocalId = r.VideoLocalId,
            ContentRejected = r.ContentRejected,
            SessionChanged = r.SessionChanged,
            FailureReason = r.FailureReason,
            FrameCount = r.FrameCount,
            RenderMilliseconds = r.RenderMilliseconds,
            AiEffectResultCloudId = aiCloudId,
            LineArtImageCloudId = lineArtCloudId,
            LineArtImageLocalId = lineArtLocalId
        };
    }
}
