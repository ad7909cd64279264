/*
 * Handles the interactive-prompt and effect steps of a capture session, and maps transformer jobs
 * to the template layers that show their results. Prompt queries and form application walk every
 * job that `_transformerJobs` holds for each entry in `_transformers`. Applying the form sets a
 * session flag, runs each job that has prompt needs, then saves the session and raises
 * `SessionChanged`. Layer resolution picks one job per layer. It writes that job's render media
 * into the `LayerRenderInput`, or the original capture when the job has no media. The video effect
 * chain trims, resizes, reverses and speed-changes a file step by step, passing the current path
 * from one step to the next.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Helpers;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Session;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.Client.TemplateManagementLibrary.Models;
using GalriVio.Client.TemplateManagementLibrary.Models.Blazor;
using GalriVio.Client.TemplateManagementLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.MediaTransformersBaseLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using System.Diagnostics;
using FileHelper = GalriVio.Client.FileManagementLibrary.Helpers.FileHelper;

namespace GalriVio.Client.SessionManagementLibrary.Services;

public partial class SessionProcessor : INotifyPropertyChanged
{
    public bool IsWaitingForInteractivePrompt()
    {
        // Once the form has been applied, the session never waits again, whatever state its jobs
        // are in.
        if (_session == null || _session.IsInteractivePromptParametersSet)
        {
            return false;
        }

        // The job lists are read under `_jobRunLock`, so the completed and started checks below
        // see one consistent view.
        lock (_jobRunLock)
        {
            foreach (var transformer in _transformers)
            {
                var jobs = _transformerJobs.GetValueOrDefault(transformer.Key)?.ToList()
                          ?? new List<IMediaTransformerJob>();
                foreach (var job in jobs)
                {
                    // Only a job that has finished locally and has not yet been started can still
                    // be waiting for prompt input. For example, a completed job that is already in
                    // `_startedJobs` is skipped.
                    if (job.ProcessStatus != ProcessLocalResultStatus.Completed)
                    {
                        continue;
                    }
                    if (_startedJobs.Contains(job))
                    {
                        continue;
                    }
                    // A null needs object counts as no need; a single job with any need is enough
                    // to return true.
                    if (transformer.GetPromptNeeds(job)?.NeedsAny == true)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    bool TryResolveTransformerLayer(
        ISessionMediaTransformer transformer,
        TemplateLocalEntity template,
        BlazorTemplateLayer layer,
        LayerRenderInput layerInput,
        bool previewRender,
        bool forceOriginal)
    {
        var layerType = layer.LayerType;
        int layerOrdinal;
        // Session-video transformers are not tied to a layer ordinal. They pick the job for the
        // layer's own video capture, or else the first job, and they return true even when no
        // media could be resolved, which leaves `layerInput` unchanged.
        if (transformer.InputSource == SessionInputSource.SessionVideo)
        {
            // Video katmanı ekranda nasıl görünüyorsa (önizleme/bitmiş fotoğraf) oradan alınır.
            var sourceLayer = layer;
            var sourceVideoCapture = SessionVideoCapture(sourceLayer);
            var orderedJobs = _transformerJobs.GetValueOrDefault(transformer.Key)?.ToList() ?? new List<IMediaTransformerJob>();
            var job = sourceVideoCapture == null
                ? null
                : orderedJobs.FirstOrDefault(x => x.CaptureResultLocalId == sourceVideoCapture.LocalId);
            // Falls back to the first job when the layer has no video capture or no job matches
            // its capture id.
            job ??= orderedJobs.FirstOrDefault();
            if (job == null)
            {
                return false;
            }
            var media = transformer.ResolveRenderMedia(job, new SessionRenderOptions(previewRender, forceOriginal));
            // When the transformer gives no media, the capture's fallback media is tried for the
            // same preview mode.
            media ??= SessionVideoFallbackMedia(sourceVideoCapture, previewRender);
            if (media != null)
            {
                layerInput.Media = media;
            }
            return true;
        }
        // `layerOrdinal` is the position of this layer among the same-type layers (or result
        // owners). It is used below to pick the job with the same index among this capture's jobs.
        if (transformer.ResultSharedByLinkedLayers)
        {
            // Sonuç katmana değil şablon grubuna bağlı: grubun her katmanı aynı jobu kullanır.
            layerOrdinal = TemplateLayerLinks
                .ResultOwners(template.Layers, x => x.LayerType == layer.LayerType)
                .IndexOf(TemplateLayerLinks.ResolveResultOwner(template.Layers, layer));
        }
        else
        {
            var layers = template.Layers.Where(x => x.LayerType == layer.LayerType).ToList();
            layerOrdinal = layers.IndexOf(layer);
        }

        var capture = CaptureForLayer(layer, "render");
        if (capture == null)
        {
            return false;
        }
        // Only jobs for this layer's capture that the transformer says belong to this layer type
        // are candidates. The list keeps its stored order, so index N means the N-th such job.
        var jobs = (_transformerJobs.GetValueOrDefault(transformer.Key)
                    ?? new List<IMediaTransformerJob>())
            .Where(x => x.CaptureResultLocalId == capture.LocalId && transformer.BelongsToLayer(x, layerType))
            .ToList();
        // The ordinal is clamped into range: with 2 jobs, ordinal 3 becomes 1, and an IndexOf miss
        // of -1 becomes 0. With no jobs it is -1, so `ElementAtOrDefault` yields null.
        layerOrdinal = jobs.Count > 0 ? Math.Clamp(layerOrdinal, 0, jobs.Count - 1) : -1;
        var job2 = jobs.ElementAtOrDefault(layerOrdinal);
        if (job2 == null && transformer.KeepLayerWhenNoResult)
        {
            // Sonucu olmayan katman orijinal çekimle gösterilir.
            layerInput.Media = OriginalCaptureMedia(capture);
            return true;
        }
        if (job2 == null)
        {
            return false;
        }
        var media2 = transformer.ResolveRenderMedia(job2, new SessionRenderOptions(previewRender, forceOriginal));
        // Even with a job in hand, a null render result falls back to the original capture, so the
        // layer still shows something.
        layerInput.Media = media2 ?? OriginalCaptureMedia(capture);
        return true;
    }

    /// Sonucu olmayan katmanlar için elde kalan orijinal çekim (foto veya video posteri).
    MediaLocalEntity? OriginalCaptureMedia(CaptureResultEntity capture)
    {
        // Image captures return their own result image. For anything else the result is read as a
        // video and its cover image is returned, so video layers get a poster frame rather than a
        // video.
        if (capture.Request.MediaType == MediaType.Image)
        {
            return _imageService.Repository.GetById(capture.ResultMediaLocalId);
        }

        var video = _videoService.Repository.GetById(capture.ResultMediaLocalId);
        return _imageService.Repository.GetById(video.CoverImageLocalId);
    }

    // Oturumun bulut kimligini dondurur. Oturum buluta senkron olmamissa ve
    // istenmisse bos kimlik loglanir: sunucu bu istegi test sayar.
    private string StampSessionCloudId(string tag, int resultLocalId, bool logIfEmpty)
    {
        // A null session gives the same empty id as an unsynced one.
        var sessionCloudId = _session?.CloudId ?? string.Empty;
        if (logIfEmpty && string.IsNullOrEmpty(sessionCloudId))
        {
            Trace.WriteLine(
                $"[{tag}] SessionCloudId BOS gidiyor (resultLocalId={resultLocalId}) — " +
                "oturum henuz buluta senkron olmamis. Sunucu bu istegi TEST sayar ve UCRETSIZ isler.");
        }
        return sessionCloudId;
    }

    // Oturum buluta senkron olduktan sonra bekleyen islerdeki SessionCloudId'yi tazeler.
    private void RefreshSessionCloudIdOnPendingJobs()
    {
        // With no cloud id yet there is nothing to stamp, so the method returns without touching
        // any job.
        var sessionCloudId = _session?.CloudId ?? string.Empty;
        if (string.IsNullOrEmpty(sessionCloudId))
        {
            return;
        }

        var changed = 0;
        // Every job in every transformer's list is stamped, whatever its status, and `changed`
        // counts all of them.
        foreach (var transformer in _transformers)
        {
            var jobs = _transformerJobs.GetValueOrDefault(transformer.Key)?.ToList()
                       ?? new List<IMediaTransformerJob>();
            foreach (var job in jobs)
            {
                transformer.StampSessionCloudId(job, sessionCloudId);
                changed++;
            }
        }
        if (changed > 0)
        {
            Trace.WriteLine($"[MTSESSION] Oturum senkron oldu (cloudId={sessionCloudId}) → {changed} istekte SessionCloudId tazelendi.");
        }
    }

    // Odeme devredilmisse mesaja odeme notu isareti eklenir.
    private string AppendPaymentCarriedNote(string message)
    {
        try
        {
            // Any exception while reading the payment state is swallowed. That includes the one
            // `_session.LocalId` throws when a provider exists but the session is null, and in
            // that case the message goes out unmarked.
            if (_paymentProvider?.IsPaymentCarriedOver(_session.LocalId) == true)
            {
                // The marker is joined to the message with the U+0001 control character, which
                // presumably lets the display side split it off from the text.
                return message + "\u0001PaymentCarriedNote";
            }
        }
        catch
        {
            // Okuma bozulursa varsayilan metin aynen gider.
        }
        return message;
    }

    // resultCode'u mesaj anahtarına çevirir; sağlayıcı arızasında işaret eklenir.
    // Sağlayıcı gövdesi (detail) yalnız izlemeye yazılır.
    private static string BuildAiErrorMessage(string resultCodeName, string? detail)
    {
        string key = AiFailureMessageKeys.ForResultCode(resultCodeName);
        // Whitespace-only detail trims to empty, so it returns the bare key and writes nothing to
        // the trace.
        detail = detail?.Trim();
        if (string.IsNullOrEmpty(detail))
        {
            return key;
        }

        System.Diagnostics.Trace.WriteLine($"[AIERR] resultCode={resultCodeName} detail={detail}");
        // Only provider-fault keys get the detail marker; other keys return as they are even
        // though the detail was traced.
        if (!AiFailureMessageKeys.IsProviderFault(key))
        {
            return key;   // anlamlı (moderasyon/içerik/limit) → detay göstermeden
        }

        // Sağlayıcı arızası / bilinmeyen → AiErrorProviderDetail işareti eklenir.
        return key + "\u0001AiErrorProviderDetail";
    }

    /// <summary>
    /// Aktif oturumda bekleyen etkileşimli prompt ihtiyaçlarını toplar.
    /// Oturum yoksa / hiçbir transformer ihtiyaç duymuyorsa NeedsAny false olan boş döner.
    /// </summary>
    public InteractivePromptNeeds GetInteractivePromptNeeds()
    {
        // Starts with every flag false, so a missing session or no needs gives `NeedsAny` false.
        var result = new InteractivePromptNeeds();
        if (_session == null)
        {
            return result;
        }
        foreach (var transformer in _transformers)
        {
            var jobs = _transformerJobs.GetValueOrDefault(transformer.Key)?.ToList()
                       ?? new List<IMediaTransformerJob>();
            foreach (var job in jobs)
            {
                MergeNeeds(result, transformer.GetPromptNeeds(job));
            }
        }
        return result;
    }

    /// <summary>
    /// Flags are OR-merged, so one job needing a field is enough for the whole session. A null
    /// source changes nothing.
    /// </summary>
    private static void MergeNeeds(InteractivePromptNeeds target, InteractivePromptNeeds? source)
    {
        if (source == null)
        {
            return;
        }
        target.Name        |= source.Name;
        target.Number      |= source.Number;
        target.Color       |= source.Color;
        target.Interest    |= source.Interest;
        target.Scene       |= source.Scene;
        target.Weather     |= source.Weather;
        target.CustomPrompt |= source.CustomPrompt;
    }

    public void SetInteractivePromptForm(InteractivePromptParameters interactivePromptParameters)
    {
        if (_session != null)
        {
            // The flag is set before jobs run, so from here on `IsWaitingForInteractivePrompt`
            // returns false for this session.
            _session.IsInteractivePromptParametersSet = true;
        }
        foreach (var transformer in _transformers)
        {
            var jobs = _transformerJobs.GetValueOrDefault(transformer.Key)?.ToList()
                       ?? new List<IMediaTransformerJob>();
            foreach (var job in jobs)
            {
                // Yalnız bu transformer'a ait bir prompt ihtiyacı varsa formu uygula.
                if (transformer.GetPromptNeeds(job) == null)
                {
                    continue;
                }
                transformer.ApplyPromptParameters(job, interactivePromptParameters);
                // İstem artık dolu; bu katmanın üretimini hemen başlat.
                TryRunTransformerJob(transformer, job);
            }
        }
        if (_session != null)
        {
            // The flag and any changes go to the repository, and `SessionChanged` is raised only
            // when a session exists. Jobs are still processed when it does not.
            _sessionRepository.Update(_session, false);
            SessionChanged?.Invoke(this, _session);
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// `CallerMemberName` fills in the calling property's name when no argument is given.
    /// </summary>
    public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Returns false when a reverse or speed pass fails or the final entity cannot be built. Trim
    /// and resize failures are ignored and leave the previous path in place. `resultVideo` is null
    /// on every false return.
    /// </summary>
    private bool TryApplyVideoEffectSegmentChain(VideoLocalEntity inputVideo, List<GalriVio.Client.SettingsLibrary.Models.VideoEffectSegment> segments,
        int settingsDuration, out VideoLocalEntity resultVideo)
    {
        resultVideo = null;
        var currentLocalPath = inputVideo.LocalPath;
        double videoDurationSec = settingsDuration;

        // Video ayarlanan süreden kısaysa ölçülen süre kullanılır
        videoDurationSec = settingsDuration > 0
            ? Math.Min(videoDurationSec, inputVideo.Duration.TotalSeconds > 0.05 ? inputVideo.Duration.TotalSeconds : settingsDuration)
            : inputVideo.Duration.TotalSeconds;
        // Segmentler klip süresine kırpılır
        segments = VideoEffectSegmentClipRule.ClampToClip(segments, videoDurationSec, out _, out _);
        // 1) Kirpma (yoksa orijinal sonuc video)
        try
        {
            if (settingsDuration > 0)
            {
                var trimOut = Path.Combine(_videoService.Repository.LocalStoragePath, $"{Guid.NewGuid():N}.mkv");
                // Trims the source to `settingsDuration` (the setting, not the measured length);
                // only a successful result with a path replaces the current file.
                var trimResult = _videoService.TrimToMaxDuration(currentLocalPath, trimOut, settingsDuration);
                if (trimResult.Success && !string.IsNullOrEmpty(trimResult.FilePath))
                {
                    currentLocalPath = trimResult.FilePath;
                }
            }
        }
        catch (Exception)
        {
        }

        //2) Boyut kontrolu/duzeltme 
        try
        {
            var resizeOut = Path.Combine(_videoService.Repository.LocalStoragePath, $"{Guid.NewGuid():N}.mkv");
            // Resize is asked with 1920 by 1920 bounds; if it fails or throws, the previous path
            // is kept.
            var resizeResult = _videoService.ResizeIfNeeded(currentLocalPath, resizeOut, 1920, 1920);
            if (resizeResult.Success && !string.IsNullOrEmpty(resizeResult.FilePath))
            {
                currentLocalPath = resizeResult.FilePath;
            }
        }
        catch (Exception)
        {
        }

        //RENDER
        // calculate reverse first (if some)
        var reverseSegments = segments
            .Where(s => (s.Effect ?? "").Trim().Equals("Reverse", StringComparison.OrdinalIgnoreCase))
            .ToList();
        // Each reverse segment is applied in turn to the output of the previous pass, and the clip
        // length is re-estimated after each one.
        foreach (var seg in reverseSegments)
        {
            if (string.IsNullOrEmpty((seg.Effect ?? "").Trim()))
            {
                continue;
            }

            var rewindOut = Path.Combine(_videoService.Repository.LocalStoragePath, $"{Guid.NewGuid()}.mp4");
            // End is passed before Start, and the current clip length goes along with them.
            var r = _videoService.RewindSegmentVideo(currentLocalPath, rewindOut, seg.End, seg.Start, videoDurationSec);
            if (!r.Success)
            {
                TryDeleteVideoTemp(rewindOut);
                // A failed reverse deletes its own temp output and stops the whole chain.
                return false;
            }

            currentLocalPath = !string.IsNullOrEmpty(r.FilePath) ? r.FilePath : rewindOut;
            // Ters oynatma klip süresini değiştirir; süre yeniden hesaplanır.
            videoDurationSec = EstimateClipAfterVideoEffectSegment(seg, videoDurationSec);
            videoDurationSec = Math.Max(videoDurationSec, 0.25);
        }

        string? tempFromReverse = null;
        // A virtual reverse output is written to a real file before the speed pass. The file is
        // kept in `tempFromReverse` as a fallback for the final step.
        if (reverseSegments.Count > 0 && _videoService.IsVirtualPath(currentLocalPath))
        {
            // Ters oynatma çıktısı sanal yoldaysa ara dosyaya yazılır
            var matIn = Path.Combine(_videoService.Repository.LocalStoragePath, $"{Guid.NewGuid():N}.mkv");
            CountRenderPass();
            var matResult = _videoService.MaterializeIntermediate(currentLocalPath, matIn);
            if (!matResult.Success || string.IsNullOrEmpty(matResult.FilePath))
            {
                return false;
            }

            currentLocalPath = matResult.FilePath;
            tempFromReverse = currentLocalPath;
            TrackRenderTempFile(currentLocalPath);
        }
        // hız efektlerini en sonda uygula: Reverse(ters oynatma) hızlandırma/yavaşlatmayla 
        // karıstırılmasın diye
        var speedSegments = segments
            .Where(s => !(s.Effect ?? "").Trim().Equals("Reverse", StringComparison.OrdinalIgnoreCase))
            .ToList();

        List<GalriVio.Client.SettingsLibrary.Models.VideoEffectSegment> mappedSegments;
        if (reverseSegments.Count == 0)
        {
            mappedSegments = speedSegments;
        }
        else
        {
            // Ters oynatılan bölüm klibi uzattığı için hız bölümleri yeni zaman çizgisine taşınır:
            // ters bölüme kadar olan kısım, ters oynatılan aynası ve tekrar ileri oynatılan kısım.
            mappedSegments = new List<GalriVio.Client.SettingsLibrary.Models.VideoEffectSegment>();
            // Only the first reverse segment defines the new timeline.
            var reverseSeg = reverseSegments[0];
            var reverseStart = reverseSeg.Start;
            var reverseEnd = reverseSeg.End;
            var reverseDur = Math.Max(0d, reverseEnd - reverseStart);
            // Uses the measured length, capped at the setting, or the setting when the length is
            // unknown. It is 0 when both are missing, and then segment ends are not capped.
            var clipLen = inputVideo.Duration.TotalSeconds > 0.05
                ? inputVideo.Duration.TotalSeconds
                : (settingsDuration > 0 ? settingsDuration : 0);
            if (settingsDuration > 0 && clipLen > settingsDuration)
            {
                clipLen = settingsDuration;
            }

            foreach (var seg in speedSegments)
            {
                if (string.IsNullOrEmpty((seg.Effect ?? "").Trim()))
                {
                    continue;
                }

                var segStart = Math.Max(0d, seg.Start);
                var segEnd = clipLen > 0d ? Math.Min(clipLen, seg.End) : seg.End;
                if (segEnd <= segStart + 0.01)
                {
                    continue;
                }

                // Each speed segment is split into up to three pieces. Worked example: reverse
                // [2,4] and speed [3,6] in a 10 s clip give [3,4] before the reversal, [4,5] for
                // the mirrored part (2·4−4 to 2·4−3), and [7,10] for the replay shifted by 2·2 s.
                var beforeEnd = Math.Min(segEnd, reverseEnd);
                if (beforeEnd > segStart + 0.01)
                {
                    mappedSegments.Add(new GalriVio.Client.SettingsLibrary.Models.VideoEffectSegment
                    { Effect = seg.Effect, Factor = seg.Factor, Start = segStart, End = beforeEnd });
                }

                var mirrorStart = Math.Max(segStart, reverseStart);
                var mirrorEnd = Math.Min(segEnd, reverseEnd);
                if (mirrorEnd > mirrorStart + 0.01)
                {
                    mappedSegments.Add(new GalriVio.Client.SettingsLibrary.Models.VideoEffectSegment
                    { Effect = seg.Effect, Factor = seg.Factor, Start = 2d * reverseEnd - mirrorEnd, End = 2d * reverseEnd - mirrorStart });
                }

                var afterStart = Math.Max(segStart, reverseStart);
                if (segEnd > afterStart + 0.01)
                {
                    mappedSegments.Add(new GalriVio.Client.SettingsLibrary.Models.VideoEffectSegment
                    { Effect = seg.Effect, Factor = seg.Factor, Start = afterStart + 2d * reverseDur, End = segEnd + 2d * reverseDur });
                }
            }
        }
        // The pieces are sorted by start time so the speed segments are in timeline order.
        segments = mappedSegments.OrderBy(s => s.Start).ToList();

        // video rendereri için hız segmentlerini hesapla
        var speedSegmentsFromSegメンテ = new List<SpeedSegment>();
        foreach (var seg in segments)
        {
            var eff = (seg.Effect ?? "").Trim();
            if (string.IsNullOrEmpty(eff))
            {
                continue;
            }

            // Factors other than 2, 4 or 8 become 4. For example, Slow with factor 3 plays at 0.25
            // speed and Fast with 8 plays at 8 times speed. Any other effect name is dropped.
            var f = seg.Factor; var useSF = (f is 2 or 4 or 8) ? seg.Factor : 4;
            double speedF;
            if (eff.Equals("Slow", StringComparison.OrdinalIgnoreCase))
            {
                speedF = 1.0 / useSF;
            }
            else if (eff.Equals("Fast", StringComparison.OrdinalIgnoreCase))
            {
                speedF = useSF;
            }
            else
            {
                continue;
            }
            speedSegmentsFromSegメンテ.Add(new SpeedSegment(seg.Start, seg.End, speedF));
        }

        if (speedSegmentsFromSegメンテ.Count > 0)
        {
            var rawCount = speedSegmentsFromSegメンテ.Count;
            // The raw list is replaced by the ramped list from `VideoEffectSpeedRamp.Apply`, and
            // the count can change, as the trace line shows.
            speedSegmentsFromSegメンテ = VideoEffectSpeedRamp.Apply(speedSegmentsFromSegメンテ, videoDurationSec, 0.5, 6);
            Trace.WriteLine($"[SPEEDRAMP] {rawCount} bolum -> {speedSegmentsFromSegメンテ.Count} (rampali), klip {videoDurationSec:0.00} sn");
        }

        if (speedSegmentsFromSegメンテ.Count > 0)
        {
            var speedOutput = Path.Combine(_videoService.Repository.LocalStoragePath, $"{Guid.NewGuid()}.mp4");
            // The speed pass gets the clip length re-estimated after the reverse passes, not the
            // original length.
            MediaData speedResult = _videoService.ChangeSegmentSpeeds(currentLocalPath, speedOutput, speedSegmentsFromSegメンテ, videoDurationSec);
            if (!speedResult.Success)
            {
                TryDeleteVideoTemp(speedOutput);
                return false;
            }

            currentLocalPath = !string.IsNullOrEmpty(speedResult.FilePath) ? speedResult.FilePath : speedOutput;
        }

        // The final result must be a real file. If materializing fails, the reverse intermediate
        // is used when it still exists; otherwise the chain fails.
        if (_videoService.IsVirtualPath(currentLocalPath))
        {
            var matFinalIn = Path.Combine(_videoService.Repository.LocalStoragePath, $"{Guid.NewGuid():N}.mkv");
            CountRenderPass();
            var matFinal = _videoService.MaterializeIntermediate(currentLocalPath, matFinalIn);
            if (!matFinal.Success || string.IsNullOrEmpty(matFinal.FilePath))
            {
                if (!string.IsNullOrEmpty(tempFromReverse) && FileHelper.Exists(tempFromReverse))
                {                     currentLocalPath = tempFromReverse;                }
                else
                {                    return false;                }
            }
            else { currentLocalPath = matFinal.FilePath; }
        }

        // The final file is tracked as a render temp, and success depends only on whether an
        // entity could be created for it.
        TrackRenderTempFile(currentLocalPath!);
        resultVideo = _videoService.CreateTransientVideoEntity(currentLocalPath!);
        return resultVideo != null;
    }

    // Bir efekt bölümünden sonra klibin tahmini süresi.
    private static double EstimateClipAfterVideoEffectSegment(GalriVio.Client.SettingsLibrary.Models.VideoEffectSegment seg, double clipLen)
    {
        // A segment with zero or negative length leaves the clip length unchanged.
        var segDur = Math.Max(0, seg.End - seg.Start);
        if (segDur <= 0)
            return clipLen;

        var e = (seg.Effect ?? "").Trim();
        var f = seg.Factor;
        // Uses the same factor rule as the speed pass, so the estimate matches what is rendered.
        var useF = (f is 2 or 4 or 8) ? seg.Factor : 4;

        if (e.Equals("Slow", StringComparison.OrdinalIgnoreCase))
            return clipLen + segDur * (useF - 1);

        if (e.Equals("Fast", StringComparison.OrdinalIgnoreCase))
            return Math.Max(0.25, clipLen - segDur * (1.0 - 1.0 / useF));

        if (e.Equals("Reverse", StringComparison.OrdinalIgnoreCase))
            return clipLen + 2 * segDur;

        // Other effects do not change the length
        return clipLen;
    }
}
