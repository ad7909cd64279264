/*
 * Helps the session render its output. It trims captured video to the recorded motion end, and it
 * keeps a list of temporary render files that are deleted later. It finds audio source paths from
 * transformer jobs or from the capture. It times each render and reports telemetry on it. It also
 * resolves data for template layers, such as images, QR text and lead form answers, and reports
 * each layer whose media is missing. Render counts passes in the shared `_renderPassCount`, which
 * ApplyMotionTrim adds to through CountRenderPass.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Interfaces;
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Helpers;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Services;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.TemplateManagementLibrary.Core.Enums;
using Microsoft.Extensions.DependencyInjection;

namespace GalriVio.Client.SessionManagementLibrary.Services
{
    public partial class SessionProcessor : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns a copy of the video cut at the motion end time, or the original video on any
        /// failure. The last result is cached in `_motionTrimmedFor` and `_motionTrimmed`, so
        /// repeated renders of the same video reuse one trim.
        /// </summary>
        private VideoLocalEntity ApplyMotionTrim(VideoLocalEntity video)
        {
            // Called before `_motionRecordEndSec` is read below.
            CaptureMotionTiming();
            // Skips trimming when there is no end time, the video is null, or the video is at most
            // 0.15 s longer than the end time. With endSec 4.0, a 4.1 s video is kept as is, while
            // a 5.0 s video is trimmed.
            if (_motionRecordEndSec is not double endSec || video == null || video.Duration.TotalSeconds <= endSec + 0.15)
                return video;

            // Cache hit: the same video as last time already has a trimmed copy.
            if (_motionTrimmedFor == video && _motionTrimmed != null)
                return _motionTrimmed;

            try
            {
                // A GUID in "N" format gives a unique file name of 32 hex digits in the
                // repository's storage folder.
                var trimmedPath = Path.Combine(_videoService.Repository.LocalStoragePath, Guid.NewGuid().ToString("N") + ".mp4");
                var trimResult = _videoService.TrimToMaxDuration(video.LocalPath, trimmedPath, endSec);
                // If trimming fails, the full video is used.
                if (!trimResult.Success || string.IsNullOrEmpty(trimResult.FilePath))
                    return video;

                var path = trimResult.FilePath;
                // A trimmed result that is virtual or not .mp4 is re-encoded into a real .mp4
                // file. CountRenderPass adds this encode to the pass count that Render reports.
                if (_videoService.IsVirtualPath(path) || !path.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase))
                {
                    var optimizedPath = Path.Combine(_videoService.Repository.LocalStoragePath, Guid.NewGuid().ToString("N") + ".mp4");
                    CountRenderPass();
                    var optimizeResult = _videoService.Optimize(path, optimizedPath, 18, "veryfast", true, "h264", false);
                    // If the re-encode fails or still gives a virtual path, the code falls back to
                    // the untrimmed video.
                    if (!optimizeResult.Success || string.IsNullOrEmpty(optimizeResult.FilePath) || _videoService.IsVirtualPath(optimizeResult.FilePath))
                        return video;
                    path = optimizeResult.FilePath;
                }

                // Tracked so that CleanupRenderTempFiles deletes it once rendering is done.
                TrackRenderTempFile(path);
                _motionTrimmedFor = video;
                _motionTrimmed = _videoService.CreateTransientVideoEntity(path);
                Trace.WriteLine($"[MOTIONTIME] video hareket bitisine kirpildi: {video.Duration.TotalSeconds:0.00} -> {endSec:0.00} sn ({Path.GetFileName(path)})");
                return _motionTrimmed;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"[MOTIONTIME] kirpma basarisiz ({ex.GetType().Name}: {ex.Message}) - tam video");
                return video;
            }
        }

        private void TrackRenderTempFile(string path)
        {
            // The duplicate check ignores case and scans the whole list.
            if (!string.IsNullOrEmpty(path) && !_renderTempFiles.Contains(path, StringComparer.OrdinalIgnoreCase))
                _renderTempFiles.Add(path);
        }

        /// <summary>
        /// Returns the local path of the first completed transformer job whose result is a video
        /// with a stored local file. Returns null when there is no such job or when any lookup
        /// throws.
        /// </summary>
        private string ResolveAiAudioSourcePath()
        {
            try
            {
                foreach (var job in AllTransformerJobs())
                {
                    if (job.ProcessStatus == ProcessLocalResultStatus.Completed &&
                        job.ResultMediaType == MediaType.Video &&
                        !string.IsNullOrEmpty(job.ResultMediaCloudId))
                    {
                        // The job's result is found by its cloud id in the local video repository.
                        var outVideo = _videoService.Repository.GetByCloudId(job.ResultMediaCloudId)?.ResponseObject;
                        if (!string.IsNullOrWhiteSpace(outVideo?.LocalPath))
                            return outVideo!.LocalPath;
                    }
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Returns the local path of the first video capture's stored video. Returns null when
        /// there is no video capture, the path is blank, or the lookup throws.
        /// </summary>
        private string ResolveOriginalAudioSourcePath()
        {
            try
            {
                var capture = captureResultEntities?
                    .FirstOrDefault(x => x.Request.MediaType == MediaType.Video);
                if (capture == null)
                    return null;
                var captureVideo = _videoService.Repository.GetById(capture.ResultMediaLocalId);
                return string.IsNullOrWhiteSpace(captureVideo?.LocalPath) ? null : captureVideo!.LocalPath;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Calls are compiled out unless DEBUG or DEVICELOG is defined where they are called, so
        /// the message argument is not evaluated either.
        /// </summary>
        [Conditional("DEBUG")]
        [Conditional("DEVICELOG")]
        private static void MediaDiag(string message) =>
            Trace.WriteLine("[MEDIADIAG][SESSION] " + message);

        private static long SafeFileSize(string path)
        {
            try { return string.IsNullOrEmpty(path) || path.StartsWith("vfs://", StringComparison.Ordinal) ? -1 : new FileInfo(path).Length; }
            catch { return -1; }
        }

        /// <summary>
        /// Deletes every tracked temp file except keepPath (compared without case) and ignores
        /// errors while deleting. The list is then cleared, so a file that failed to delete is no
        /// longer tracked.
        /// </summary>
        private void CleanupRenderTempFiles(string keepPath = null)
        {
            foreach (var path in _renderTempFiles)
            {
                if (!string.IsNullOrEmpty(keepPath) && string.Equals(path, keepPath, StringComparison.OrdinalIgnoreCase))
                    continue;
                try { if (FileHelper.Exists(path)) FileHelper.Delete(path); }
                catch { }
            }
            _renderTempFiles.Clear();
        }

        private ImportMediaResult Render(TemplateLocalEntity template, bool previewRender = false, bool gifRender = false, bool forceOriginal = false)
        {
            // Saves the outer pass count and sets the counter to zero, so only this render's
            // passes are counted. Afterwards the outer value is restored and this render's passes
            // are not added to it: with 2 outer passes and 3 here, telemetry gets 3 and the
            // counter goes back to 2.
            var watch = Stopwatch.StartNew();
            var outerPassCount = _renderPassCount;
            _renderPassCount = 0;
            ImportMediaResult result = null;
            try
            {
                // If RenderCore throws, result stays null and telemetry reports success as false.
                result = RenderCore(template, previewRender, gifRender, forceOriginal);
                return result;
            }
            finally
            {
                watch.Stop();
                var passCount = _renderPassCount;
                _renderPassCount = outerPassCount;
                try
                {
                    // Telemetry errors are swallowed so they never replace the render's result or
                    // exception.
                    ReportRenderTelemetry(watch.ElapsedMilliseconds, previewRender, gifRender, forceOriginal, result, passCount);
                }
                catch { }
            }
        }

        private void ReportRenderTelemetry(long elapsedMs, bool previewRender, bool gifRender, bool forceOriginal, ImportMediaResult result, int passCount)
        {
            // Returns early for the null reporter, which avoids the repository and settings
            // lookups below.
            if (_renderTelemetry is NullRenderTelemetryReporter)
                return;

            // Order of priority: preview, then gif, then original, then final. With both preview
            // and gif set, the phase is "preview".
            var phase = previewRender ? "preview" : gifRender ? "gif" : forceOriginal ? "original" : "final";
            VideoLocalEntity sourceVideo = null;
            try
            {
                // Takes the first video capture that has a stored local file. If the lookup fails,
                // it stays null and the source fields are reported as 0 or "".
                sourceVideo = captureResultEntities?
                    .Where(x => x.Request.MediaType == MediaType.Video)
                    .Select(x => _videoService.Repository.GetById(x.ResultMediaLocalId))
                    .FirstOrDefault(v => v != null && !string.IsNullOrEmpty(v.LocalPath));
            }
            catch { }

            var codec = string.Empty;
            var quality = string.Empty;
            try
            {
                // Unset settings default to "h264" and "low" and are lower-cased so that values
                // can be compared.
                codec = (_settingService.GetValue<string>("OutputCodec") ?? "h264").ToLowerInvariant();
                quality = (_settingService.GetValue<string>("OutputQualityProfile") ?? "low").ToLowerInvariant();
            }
            catch { }

            _renderTelemetry.ReportRender(
                ("phase", phase),
                ("render_ms", (int)Math.Min(elapsedMs, int.MaxValue)),
                ("pass_count", passCount),
                ("success", result?.Success ?? false),
                ("out_type", result?.Media?.MediaType.ToString() ?? ""),
                ("session_format", _session?.SessionStartFormat.ToString() ?? ""),
                ("codec", codec),
                ("quality", quality),
                ("src_w", (int)(sourceVideo?.Width ?? 0)),
                ("src_h", (int)(sourceVideo?.Height ?? 0)),
                ("src_fps", Math.Round(sourceVideo?.FrameRate ?? 0, 2)),
                ("src_dur_sec", Math.Round(sourceVideo?.Duration.TotalSeconds ?? 0, 2)),
                ("src_bytes", sourceVideo?.FileBytesSize ?? 0L),
                ("src_codec", sourceVideo?.VideoCodec ?? ""));
        }

        private ImageLocalEntity ResolveTemplateLayerImage(TemplateLocalEntity template, BlazorTemplateLayer layer, string renderKind)
        {
            // A null image means the layer is not drawn. The report tells apart a layer that has a
            // cloud id but no local copy from one that has no cloud id at all.
            var image = _templateService.ResolveLayerImage(template, layer);
            if (image == null)
                ReportMissingTemplateMedia(template, layer, !string.IsNullOrEmpty(layer.ImageCloudId), renderKind);
            return image;
        }

        private string ResolveQrData()
        {
            // Sessions without a cloud object get a fixed site address, because there is no result
            // page URL yet.
            if (!_session.IsCloudObjectExist)
            {
                return "https://galrivio.com/";
            }

            return _session.GetResultPageUrl();
        }

        private string ResolveLeadAnswerText(BlazorTemplateLayer layer)
        {
            // Returns null when no lead form was submitted or there are no rows, so callers can
            // tell "no data" apart from an empty answer.
            var leadResults = _session.LeadFormResults;
            if (leadResults == null || !leadResults.LeadFormSubmitted || leadResults.LeadFormElements?.Rows == null)
            {
                return null;
            }

            // Maps Answer1 to Answer9 onto zero-based row indexes. Answer3 becomes 2, so at least
            // three rows are needed. Any other value becomes -1.
            var answerNumber = layer.SelectedLeadAnswerNumber switch
            {
                LeadAnswerType.Answer1 => 0,
                LeadAnswerType.Answer2 => 1,
                LeadAnswerType.Answer3 => 2,
                LeadAnswerType.Answer4 => 3,
                LeadAnswerType.Answer5 => 4,
                LeadAnswerType.Answer6 => 5,
                LeadAnswerType.Answer7 => 6,
                LeadAnswerType.Answer8 => 7,
                LeadAnswerType.Answer9 => 8,
                _ => -1
            };

            if (answerNumber < 0 || answerNumber >= leadResults.LeadFormElements.Rows.Count)
            {
                return null;
            }

            // A null answer in an existing row becomes an empty string, not null.
            return leadResults.LeadFormElements.Rows[answerNumber].Answer ?? string.Empty;
        }

        private bool IsLeadFormReadyForRender()
        {
            // False only when a lead form exists, the CaptureLeads setting is true, and the form
            // has not been submitted. A null setting counts as not capturing leads, so the result
            // is true.
            return !(_session.LeadFormOptions?.LeadFormExist == true
                     && _settingService.GetValue<bool?>("CaptureLeads") == true
                     && !(_session.LeadFormResults?.LeadFormSubmitted ?? false)
                     && _session.LeadFormOptions is { LeadFormExist: true });
        }

        /// <summary>
        /// Reports a template layer whose media isn't on this device, so the
        /// layer isn't drawn; logged once per (template, layer) pair.
        /// </summary>
        private void ReportMissingTemplateMedia(TemplateLocalEntity template, BlazorTemplateLayer layer, bool hasCloudId, string renderKind)
        {
            // A null template gives a key of ":" plus the layer id, so all such layers share one
            // dedup key per layer id. TryAdd returns false for a key already reported.
            var dedupKey = $"{template?.LocalId}:{layer.Id}";
            if (!_reportedMissingTemplateMedia.TryAdd(dedupKey, 0))
                return;

            // "not_on_device" means the layer has a cloud id but no local copy. "no_cloud_id"
            // means the layer has no cloud id.
            var reason = hasCloudId ? "not_on_device" : "no_cloud_id";
            Trace.WriteLine($"[TEMPLATEMEDIA] sablon katmaninin medyasi yok, katman cizilmedi: " +
                            $"template={template?.CloudId ?? template?.LocalId.ToString()} layer={layer.Id} type={layer.LayerType} " +
                            $"sebep={reason} render={renderKind} oturum={LocalId}");
            // Goes through the same dedup as the log line above, so telemetry also gets one event
            // per key.
            _renderTelemetry.ReportSessionEvent("template_layer_media_missing",
                ("layer_type", layer.LayerType), ("reason", reason), ("render", renderKind),
                ("template_cloud_id", template?.CloudId ?? ""));
        }
    }
}
