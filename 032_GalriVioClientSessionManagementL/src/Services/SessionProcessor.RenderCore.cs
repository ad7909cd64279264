/*
 * Renders a session's template into a final image or video, imports the result into local media
 * storage, and includes helpers that seed transformer jobs from GIF template layers and pick the
 * capture result for a layer. RenderCore clears old temp files and walks the template layers,
 * filling a TemplateRenderInput with capture media, transformer output, template images and
 * videos, QR data or lead answers. It passes that input to the template renderer. For video output
 * it then mixes the audio sources, sets the codec, CRF and preset fields, passes the file to fd
 * and imports the bytes. Intermediate files are recorded with TrackRenderTempFile and removed by
 * CleanupRenderTempFiles before each return. The shared state read or changed here is
 * captureResultEntities, the _session entity and the _transformerJobs map.
 */
using GalriVio.Client.AudioProcessorLibrary.Models.Entities;
using GalriVio.Client.AudioProcessorLibrary.Services;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Models;
using GalriVio.Client.SettingsLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AudioProcessResult = GalriVio.Client.SettingsLibrary.Models.ProcessResult;

namespace GalriVio.Client.SessionManagementLibrary.Services
{
    public partial class SessionProcessor : INotifyPropertyChanged
    {
        /// <summary>
        /// What the three flags do: previewRender returns a blurred image, gifRender builds one
        /// video from every capture's image, and forceOriginal is passed on to transformer
        /// resolution and sets the output kind. The result is the import result of the rendered
        /// media, or a failed ImportMediaResult when rendering reports no success.
        /// </summary>
        private FileManagementLibrary.Models.ImportMediaResult RenderCore(TemplateLocalEntity template, bool previewRender = false, bool gifRender = false, bool forceOriginal = false)
        {
            // Clears temp files left by an earlier render, so the list only holds files created by
            // this one.
            this.CleanupRenderTempFiles();
            TemplateRenderInput templateRender = new(template)
            {
                OutputSize = template.OutputSize,
                BackgroundColor = template.BackgroundColor,
                LayerInputs = [],
                PreviewMode = previewRender,
            };

            // Is 0 when the capture list is null, and the index checks below rely on it.
            int captureCount = this.captureResultEntities?.Count ?? 0;
            // Precedence is preview, then gif, then original, then final. For example,
            // previewRender=true with gifRender=true gives "preview". The value is used for
            // template image lookup and missing-media reports.
            string effectiveOutputKind = previewRender ? "preview" : gifRender ? "gif" : forceOriginal ? "original" : "final";
            // Starts at -1 so the increment at the top of the loop gives 0 for the first layer. It
            // is kept in scope for the exception log.
            int layerIndex = -1;

            foreach (BlazorTemplateLayer layer in template.Layers)
            {
                layerIndex++;

                LayerRenderInput layerRender = new(layer)
                {
                    ObjectFit = template.ResolveLayerObjectFit(layer),
                };

                try
                {
                    // Layer types that have a registered transformer are handled first. When
                    // TryResolveTransformerLayer returns false, the layer is left out of the
                    // render input entirely.
                    ISessionMediaTransformer? transformer = this.TransformerForLayer(layer.LayerType);
                    if (transformer is not null)
                    {
                        if (!this.TryResolveTransformerLayer(transformer, template, layer, layerRender, previewRender, forceOriginal))
                        {
                            continue;
                        }
                    }
                    else if (layer.LayerType == "Capture" || GalriVio.Client.TemplateManagementLibrary.Services.TemplateLayerCatalog.UsesCapture(layer.LayerType))
                    {
                        if (layer.LayerType == "Capture")
                        {
                            // A negative CaptureIndex is treated as 0.
                            int sessionCaptureIndex = Math.Max(0, layer.CaptureIndex);
                            // Falls back when the layer's capture is past the end of the list, has
                            // no result media id, or has not reached LocalCaptureCompleted.
                            if (sessionCaptureIndex >= captureCount
                                || captureResultEntities![sessionCaptureIndex].ResultMediaLocalId <= 0
                                || captureResultEntities[sessionCaptureIndex].ProcessStatus < GalriVio.CaptureLibrary.Core.Models.Dto.CaptureResultStatus.LocalCaptureCompleted)
                            {
                                // Picks the first capture that is completed and has media.
                                // FirstOrDefault(0) gives index 0 when none qualifies. For
                                // example, statuses [pending, done, done] give index 1.
                                sessionCaptureIndex = captureResultEntities!
                                    .Select((e, i) => (e, i))
                                    .Where(x => x.Item1.ProcessStatus >= GalriVio.CaptureLibrary.Core.Models.Dto.CaptureResultStatus.LocalCaptureCompleted && x.Item1.ResultMediaLocalId > 0)
                                    .Select(x => x.Item2)
                                    .FirstOrDefault(0);
                            }

                            // Image captures go in as still images, except in GIF renders, where
                            // the capture list is turned into a video instead.
                            if (captureResultEntities![sessionCaptureIndex].Request.MediaType == MediaType.Image && !gifRender)
                            {
                                layerRender.Media = this._imageService.Repository.GetById(captureResultEntities![sessionCaptureIndex].ResultMediaLocalId);
                                templateRender.LayerInputs.Add(layerRender);
                                continue;
                            }

                            VideoLocalEntity resultMedia;
                            if (gifRender)
                            {
                                // Uses every capture's result id, looked up in the image
                                // repository, not only the capture for this layer.
                                List<string> paths = this.captureResultEntities!
                                    .Select(x => this._imageService.Repository.GetById(x.ResultMediaLocalId).LocalPath)
                                    .ToList();

                                if (paths is null || paths.Count == 0)
                                {
                                    continue;
                                }

                                string videoPath = Path.Combine(this._videoService.Repository.LocalStoragePath, $"{Guid.NewGuid()}.mp4");

                                // The "VideoDuration" setting, or 5 when unset, is passed as the
                                // frame-rate argument of ImageSequenceToVideo.
                                int? sValue = this._settingService.GetValue<int?>("VideoDuration");
                                int fpsValue = sValue ?? 5;
                                FileManagementLibrary.Models.MediaData gifVideoResult = this._videoService.ImageSequenceToVideo(paths, videoPath, fpsValue, 3);
                                if (!gifVideoResult.Success)
                                {
                                    continue;
                                }

                                // Uses the requested output path when the result reports no path.
                                string sequencePath = gifVideoResult.FilePath ?? videoPath;
                                // A virtual path is written out to a new .mkv under local storage
                                // and counted as a render pass. If that fails, the virtual path is
                                // kept.
                                if (this._videoService.IsVirtualPath(sequencePath))
                                {
                                    string renderPath = Path.Combine(this._videoService.Repository.LocalStoragePath, $"{Guid.NewGuid():N}.mkv");
                                    CountRenderPass();
                                    FileManagementLibrary.Models.MediaData mat = this._videoService.MaterializeIntermediate(sequencePath, renderPath);
                                    if (mat.Success && !string.IsNullOrEmpty(mat.FilePath))
                                    {
                                        sequencePath = mat.FilePath;
                                    }
                                }

                                // Tracked so the later cleanup deletes the sequence file. The
                                // transient entity wraps that path for the render.
                                this.TrackRenderTempFile(sequencePath);
                                resultMedia = this._videoService.CreateTransientVideoEntity(sequencePath);
                            }
                            else
                            {
                                // For a normal video capture, the stored video entity of the
                                // chosen capture is used.
                                resultMedia = this._videoService.Repository.GetById(captureResultEntities![sessionCaptureIndex].ResultMediaLocalId);
                            }

                            // Previews use the video's cover image, so the boomerang and
                            // slow-motion steps below never run for previews.
                            if (previewRender)
                            {
                                layerRender.Media = this._imageService.Repository.GetById(resultMedia.CoverImageLocalId);
                                templateRender.LayerInputs.Add(layerRender);
                                continue;
                            }

                            // In boomerang sessions, resultMedia is replaced only when
                            // BoomerangFromVideo succeeds. Otherwise the plain capture video
                            // stays.
                            if (this._session.SessionStartFormat == SessionStartModeFormat.Boomerang)
                            {
                                string boomerangPath = Path.Combine(this._videoService.Repository.LocalStoragePath, $"{Guid.NewGuid()}.mp4");
                                FileManagementLibrary.Models.MediaData boomerangResult = this._videoService.BoomerangFromVideo(resultMedia.LocalPath, boomerangPath);
                                if (boomerangResult.Success)
                                {
                                    string boomPath = boomerangResult.FilePath ?? boomerangPath;
                                    if (this._videoService.IsVirtualPath(boomPath))
                                    {
                                        string renderPath = Path.Combine(this._videoService.Repository.LocalStoragePath, $"{Guid.NewGuid():N}.mkv");
                                        CountRenderPass();
                                        FileManagementLibrary.Models.MediaData mat = this._videoService.MaterializeIntermediate(boomPath, renderPath);
                                        if (mat.Success && !string.IsNullOrEmpty(mat.FilePath))
                                        {
                                            boomPath = mat.FilePath;
                                        }
                                    }

                                    this.TrackRenderTempFile(boomPath);
                                    resultMedia = this._videoService.CreateTransientVideoEntity(boomPath);
                                }
                            }
                            else if (this._session.SessionStartFormat == SessionStartModeFormat.SlowMotion)
                            {
                                // In slow-motion sessions, the video is trimmed first. The
                                // effect-segment chain is then applied, and its result replaces
                                // the video only when the call succeeds and returns an entity.
                                resultMedia = this.ApplyMotionTrim(resultMedia);
                                List<VideoEffectSegment> effectSegments = this.ResolveVideoEffectSegments();
                                int chainClipDuration = this.EffectClipDurationSeconds();
                                if (effectSegments.Count > 0
                                    && this.TryApplyVideoEffectSegmentChain(resultMedia, effectSegments.ToList(), chainClipDuration, out VideoLocalEntity? chainedResult)
                                    && chainedResult is not null)
                                {
                                    resultMedia = chainedResult;
                                }
                            }

                            // Falls through to the common add after the try block.
                            layerRender.Media = resultMedia;
                        }
                        else
                        {
                            // Other capture-based layer types clamp the index into range. For
                            // example, CaptureIndex 5 with 3 captures uses index 2. The value is
                            // null when there are no captures.
                            CaptureResultEntity? wClipTrack = captureCount > 0 ? this.captureResultEntities![Math.Clamp(layer.CaptureIndex, 0, captureCount - 1)] : null;
                            if (wClipTrack is not null && wClipTrack.Request.MediaType == MediaType.Video)
                            {
                                // Video captures use the session's fallback media. The layer is
                                // skipped when there is none.
                                FileManagementLibrary.Models.Entities.MediaLocalEntity? fb = this.SessionVideoFallbackMedia(wClipTrack, previewRender);
                                if (fb is null)
                                {
                                    continue;
                                }

                                layerRender.Media = fb;
                                templateRender.LayerInputs.Add(layerRender);
                                continue;
                            }

                            // With no captures, the layer is left out.
                            if (wClipTrack is null)
                            {
                                continue;
                            }

                            // Image captures use the original capture media.
                            layerRender.Media = this.OriginalCaptureMedia(wClipTrack);
                        }
                    }
                    else if (layer.LayerType is "Image" or "Logo")
                    {
                        // Image and Logo layers are resolved from the template's own images, using
                        // the effective output kind.
                        layerRender.Media = this.ResolveTemplateLayerImage(template, layer, effectiveOutputKind);
                    }
                    else if (layer.LayerType is "Video")
                    {
                        // A Video layer whose local video is missing is reported, with a flag for
                        // whether a cloud id exists. The layer is still added, with null media.
                        layerRender.Media = this._videoService.Repository.GetById(layer.VideoLocalId);
                        if (layerRender.Media is null)
                        {
                            this.ReportMissingTemplateMedia(template, layer, !string.IsNullOrEmpty(layer.VideoCloudId), effectiveOutputKind);
                        }
                    }
                    else if (layer.LayerType is "QR")
                    {
                        // QR layers carry data rather than media.
                        layerRender.QrData = this.ResolveQrData();
                    }
                    else if (layer.LayerType is "LeadAnswer")
                    {
                        // A LeadAnswer layer with no answer is dropped from the render.
                        string? answer = this.ResolveLeadAnswerText(layer);
                        if (answer is not null)
                        {
                            layerRender.LeadAnswerText = answer;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the failing layer's index and rethrows, so one failing layer ends the
                    // whole RenderCore call with that exception.
                    Debug.WriteLine($"=====> TestFunction exception for layer at index {layerIndex}: {ex.Message}");
                    throw;
                }

                // Layer types that match no branch above are still added, with only ObjectFit set.
                templateRender.LayerInputs.Add(layerRender);
            }

            if (!previewRender)
            {
                // Only final renders align template video layers to the result duration. Previews
                // skip this step.
                this.FitTemplateVideoLayersToResultDuration(templateRender);
            }

            foreach (LayerRenderInput li in templateRender.LayerInputs)
            {
                if (li.Media is VideoLocalEntity v2)
                {
                    bool virtualOut = this._videoService.IsVirtualPath(v2.LocalPath);
                    _ = virtualOut;
                }

                // Any .mkv layer media under local storage is tracked as a temp file, so cleanup
                // also removes materialized intermediates that reached the layer list.
                if (li.Media is VideoLocalEntity v && !string.IsNullOrEmpty(v.LocalPath)
                    && v.LocalPath.EndsWith(".mkv", StringComparison.OrdinalIgnoreCase)
                    && v.LocalPath.StartsWith(this._videoService.Repository.LocalStoragePath, StringComparison.OrdinalIgnoreCase))
                {
                    this.TrackRenderTempFile(v.LocalPath);
                }
            }

            // Hands the assembled layer list to the template renderer.
            MediaData renderResult = this._templateRender.Render(templateRender);

            // Font fallbacks from the last render are added to the session once each, compared
            // without case. Previews do not record them.
            if (!previewRender && this._templateRender.LastRenderFontFallbacks.Count > 0)
            {
                this._session.FontFallbackWarnings ??= [];
                foreach (string fallback in this._templateRender.LastRenderFontFallbacks)
                {
                    if (!this._session.FontFallbackWarnings.Contains(fallback, StringComparer.OrdinalIgnoreCase))
                    {
                        this._session.FontFallbackWarnings.Add(fallback);
                    }
                }
            }

            // When a trial watermark is set, it stamps the output at the template's output size.
            if (this._trialWatermark is not null)
            {
                renderResult = this._trialWatermark.StampOutput(renderResult, template.OutputSize.Width, template.OutputSize.Height);
            }

            // Stays null for image output. The preview and return paths below test it.
            FileManagementLibrary.Models.ImportMediaResult? finalVideoImport = null;

            if (renderResult.Type == MediaType.Video)
            {
                // Original audio is on by default. AI audio is off by default and only used when
                // some template layer produces video.
                bool useOriginalAudio = this._settingService.GetValue<bool?>("VideoUseOriginalAudio") ?? true;
                bool useAiAudio = (this._settingService.GetValue<bool?>("VideoUseAiAudio") ?? false)
                    && (template.Layers?.Any(x => GalriVio.Client.TemplateManagementLibrary.Services.TemplateLayerCatalog.ProducesVideo(x.LayerType)) == true);

                string? originalTrackPath = useOriginalAudio ? this.ResolveOriginalAudioSourcePath() : null;
                string? aiAudioPath = useAiAudio ? this.ResolveAiAudioSourcePath() : null;

                FileSettingEntry? musicSetting = this._settingService.GetValue<FileSettingEntry>("RenderMusic");
                // Render music is used only when the setting is toggled and has a positive local
                // id. An unknown audio entity gives null.
                string? renderMusicPath = musicSetting?.IsToggled == true && musicSetting.LocalId > 0
                    ? this._audioService.Repository.GetById(musicSetting.LocalId)?.LocalPath
                    : null;

                // Sources are collected in the order original, AI, music. Empty paths, missing
                // files and case-insensitive duplicates are then removed, keeping the first. For
                // example, music that has the same path as the original track leaves one source.
                List<string> mixSources = new();
                if (!string.IsNullOrWhiteSpace(originalTrackPath)) { mixSources.Add(originalTrackPath!); }
                if (!string.IsNullOrWhiteSpace(aiAudioPath)) { mixSources.Add(aiAudioPath!); }
                if (!string.IsNullOrWhiteSpace(renderMusicPath)) { mixSources.Add(renderMusicPath!); }

                mixSources = mixSources.Where(x => !string.IsNullOrWhiteSpace(x) && FileHelper.Exists(x))
                    .Distinct(StringComparer.OrdinalIgnoreCase).ToList();

                // Source clips without an audio stream must not be passed to multi-input mix filters
                List<string> silentClips = mixSources.Where(x => !this._videoService.HasAudioTrack(x)).ToList();
                if (silentClips.Count > 0)
                {
                    mixSources = mixSources.Except(silentClips, StringComparer.OrdinalIgnoreCase).ToList();
                }

                // True when nothing is left to mix. The flag is passed to fd.
                bool dropAudioOps = mixSources.Count == 0;
                FileManagementLibrary.Models.MediaData normalized = renderResult;
                bool musicApplied = false;
                // One source goes through AddMusic and several go through MixAudio. If the call
                // fails or throws, normalized stays the silent render and musicApplied stays
                // false.
                if (mixSources.Count > 0 && this._videoService.PathExists(renderResult.FilePath))
                {
                    try
                    {
                        string audioOutput = Path.Combine(this._videoService.Repository.LocalStoragePath, $"{Guid.NewGuid()}.mp4");
                        FileManagementLibrary.Models.MediaData audioResult = mixSources.Count == 1
                            ? this._videoService.AddMusic(renderResult.FilePath, mixSources[0], audioOutput)
                            : this._videoService.MixAudio(renderResult.FilePath, mixSources, audioOutput);
                        if (audioResult.Success)
                        {
                            normalized = audioResult;
                            musicApplied = true;
                        }
                    }
                    catch (Exception audioEx)
                    {
                        // The exception is only logged, so rendering goes on without mixed audio.
                        Debug.WriteLine($"[SESSIONPROCESSOR] Audio post-process failed: {audioEx.Message}");
                    }
                }

                // Any codec setting other than "hevc" becomes "h264".
                this.codec = (this._settingService.GetValue<string>("OutputCodec") ?? "h264").ToLowerInvariant();
                if (this.codec != "hevc")
                {
                    this.codec = "h264";
                }

                // Any quality profile other than "high" becomes "low".
                string qualityProfile = (this._settingService.GetValue<string>("OutputQualityProfile") ?? "low").ToLowerInvariant();
                if (qualityProfile != "high")
                {
                    qualityProfile = "low";
                }

                // The CRF values are: h264 low 23, h264 high 18, hevc low 28, hevc high 22. They
                // are stored in the crf field.
                switch (this.codec)
                {
                    case "h264":
                        this.crf = qualityProfile == "low"
                            ? 23
                            : qualityProfile == "high"
                                ? 18 : 23;
                        break;
                    case "hevc":
                        this.crf = qualityProfile == "low"
                            ? 28
                            : qualityProfile == "high"
                                ? 22 : 23;
                        break;
                    default:
                        this.crf = 23;
                        break;
                }

                // Uses the "medium" preset for high quality and "veryfast" otherwise.
                this.preset = qualityProfile == "high"
                    ? "medium" : "veryfast";

                // If fd returns null for a file with mixed audio, TryDropAudioOps is called on
                // that file. fd is then retried on the unmixed render with the drop flag set.
                MediaData? optimized = fd(normalized.FilePath, dropAudioOps);
                if (optimized is null && musicApplied)
                {
                    this._videoService.TryDropAudioOps(normalized.FilePath);
                    normalized = renderResult;
                    optimized = fd(renderResult.FilePath, true);
                }

                // When fd still returns null, the mixed or raw render is kept as the output.
                if (optimized is not null)
                {
                    normalized = optimized;
                }

                // Throws unless the output is a real, non-virtual file, because its bytes are read
                // next.
                if (string.IsNullOrEmpty(normalized.FilePath) || this._videoService.IsVirtualPath(normalized.FilePath))
                {
                    throw new System.ApplicationException($"Render produced no readable video output (path: {normalized.FilePath}). Optimize may have failed.");
                }

                // Reads the file bytes and imports them as a new video. The imported entity is
                // marked HighPriority and saved.
                normalized.Data = FileHelper.ReadAllBytes(normalized.FilePath);
                finalVideoImport = this._videoService.ImportMediaFromData(normalized.Data);
                if (finalVideoImport.Media is VideoLocalEntity vVid)
                {
                    vVid.HighPriority = true;
                    this._videoService.Repository.Update(vVid, false);
                }

                // From here on, the final video stands in for the raw render.
                renderResult = normalized;
            }

            // Previews are blurred with 30f and 70. For video templates the blur uses the imported
            // video's cover image, so the preview result becomes an image. That image is imported
            // below, after the video was already imported above.
            if (previewRender)
            {
                if (renderResult.Type == MediaType.Image)
                {
                    renderResult = this._imageService!.BlurImage(renderResult.Data, 30f, 70);
                }
                else if (renderResult.Type == MediaType.Video)
                {
                    if (finalVideoImport?.Media is VideoLocalEntity vidForCover)
                    {
                        ImageLocalEntity cover = this._imageService!.Repository.GetById(vidForCover.CoverImageLocalId);
                        renderResult = this._imageService.BlurImage(cover.GetImageBytes(), 30f, 70);
                    }
                }
            }

            // On failure, temp files are cleared and a failed result with a message is returned.
            if (renderResult.Success == false)
            {
                this.CleanupRenderTempFiles();
                return new FileManagementLibrary.Models.ImportMediaResult(false) { Message = "Render process failed." };
            }

            // Passes the imported video's path to cleanup so it is kept, then returns the video
            // import result.
            if (renderResult.Type == MediaType.Video)
            {
                string? outPath = (finalVideoImport?.Media as VideoLocalEntity)?.LocalPath;
                this.CleanupRenderTempFiles(outPath);
                return finalVideoImport!;
            }

            // Image results are imported from their bytes, marked HighPriority and saved.
            this.CleanupRenderTempFiles();
            FileManagementLibrary.Models.ImportMediaResult importedImageResult = this._imageService.ImportMediaFromData(renderResult.Data);
            if (importedImageResult?.Media is ImageLocalEntity imageForHighPriority)
            {
                imageForHighPriority.HighPriority = true;
                this._imageService.Repository.Update(imageForHighPriority, true);
            }

            return importedImageResult!;
        }

        /// <summary>
        /// Works on the _session field. It marks the session completed, saves it, writes a UTC
        /// trace line, and then raises SessionCompleted, so handlers see the saved state.
        /// </summary>
        private void MarkAsCompleted(GalriVio.Client.SessionManagementLibrary.Data.Models.Entities.SessionResultEntity currentSession, SessionResultCode aiEffectError, string message)
        {
            _session.MarkAsCompleted(aiEffectError, message);
            _sessionRepository.Update(_session, false);
            System.Diagnostics.Trace.WriteLine($"[AITIME] {DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss.fffZ} session completed session={_session.LocalId} code={aiEffectError}");
            SessionCompleted?.Invoke(this, _session);
        }
        /// <summary>
        /// Selects only the transformers whose input source is the session video.
        /// </summary>
        private List<ISessionMediaTransformer> SessionVideoTransformers()
            => this._transformers.Where(t => t.InputSource == SessionInputSource.SessionVideo).ToList();

        /// <summary>
        /// For each session-video transformer that has no jobs yet and handles a layer type found
        /// in gifLayers, this resets the stored result ids, builds a new job list with
        /// InitializeStepJobs and adds its AudioProcessResult rows to ProcessResults. The session
        /// is saved and the change notice raised once, only when some transformer was set up.
        /// </summary>
        private void InitializeSessionVideoJobsFromGifTemplate(List<BlazorTemplateLayer> gifLayers)
        {
            bool changed = false;
            foreach (ISessionMediaTransformer transformer in this.SessionVideoTransformers())
            {
                // Transformers that already have jobs are skipped, so calling this again does not
                // duplicate jobs.
                if ((this._transformerJobs.GetValueOrDefault(transformer.Key)?.Count ?? 0) > 0)
                {
                    continue;
                }

                if (!gifLayers.Any(l => transformer.LayerTypes.Contains(l.LayerType)))
                {
                    continue;
                }

                // Stored ids are reset before the empty list is put in place and filled.
                SessionTransformerResultIds.Reset(this._session, transformer.Key);
                this._transformerJobs[transformer.Key] = [];
                this.InitializeStepJobs(transformer, gifLayers);
                foreach (IMediaTransformerJob job in this._transformerJobs[transformer.Key])
                {
                    // Only jobs of the SettingsLibrary ProcessResult type, aliased
                    // AudioProcessResult, are shown in ProcessResults.
                    if (job is AudioProcessResult audioRow)
                    {
                        this.ProcessResults.Add(audioRow);
                    }
                }

                changed = true;
            }

            // Saves and notifies once at the end, not once per transformer.
            if (changed)
            {
                this._sessionRepository.Update(this._session, false);
                this.OnPropertyChanged(nameof(this.ProcessResults));
            }
        }

        /// <summary>
        /// Logs a trace line, labelled with the caller's where text, when CaptureIndex is past the
        /// end of the list. It then clamps the index. For example, index 4 with 2 captures returns
        /// the capture at index 1. A negative index is clamped to 0 without a log, and null is
        /// returned when there are no captures.
        /// </summary>
        private CaptureResultEntity? CaptureForLayer(BlazorTemplateLayer layer, string where)
        {
            int captureCount = this.captureResultEntities?.Count ?? 0;
            if (layer.CaptureIndex >= captureCount)
            {
                Trace.WriteLine($"[SESSIONSTEP] {where}: katman {layer.LayerType} CaptureIndex={layer.CaptureIndex} cekim sayisi={captureCount} " +
                    $"(PoseIndex={layer.PoseIndex}, sablon={this._session?.SelectedTemplateLocalId}) - sinira kirpildi.");
            }

            return captureCount <= 0
                ? null
                : this.captureResultEntities![Math.Clamp(layer.CaptureIndex, 0, captureCount - 1)];
        }

        /// <summary>
        /// Same clamped lookup as CaptureForLayer, without the trace line.
        /// </summary>
        private CaptureResultEntity? SessionVideoCapture(BlazorTemplateLayer layer)
        {
            int captureCount = this.captureResultEntities?.Count ?? 0;
            return captureCount <= 0 ? null
                : this.captureResultEntities![Math.Clamp(layer.CaptureIndex, 0, captureCount - 1)];
        }
    }
}
