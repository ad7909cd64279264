/*
 * Runs a trial motion-video generation from the current form and test input image, and reports it
 * through state strings, an elapsed-seconds counter and an optional test-queue job. RunTestVideo
 * checks the inputs and waits for uploads. It records the run's identity (token, modal epoch,
 * edited item) and its analytics values, then starts frame pre-transforms in parallel while an
 * optional AI-effect or prompt pre-transform replaces the motion input. Once the frames settle, it
 * builds the request, hands a result entity to the motion video service and awaits its callback.
 * Only the run whose token and epoch still match updates the visible state, while job completion
 * and telemetry follow every answered run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.AiMotionVideoLibrary.Core.Enums;
using GalriVio.AiMotionVideoLibrary.Core.Models;
using GalriVio.AiMotionVideoLibrary.Core.Models.Api;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.AiEffectLibrary.UI.MAUI.Models;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.AiMotionVideoLibrary.Models.ViewModels;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;

namespace GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.ViewModels;

public partial class AiVideoViewModel
{
    #region Test

    // "Test" — mevcut bir medya ile deneme video uretir ve test alanina
    // oynatici olarak gosterir. Uretilen video sonucta saklanir (kart Son test).
    // Aktif deneme sag ust pill'de gorunur; fazla testler sirada bekler.
    public async Task RunTestVideo()
    {
        // A missing test image, or one whose CloudId is still empty, ends as an error with no
        // result code, before any job or counter starts.
        if (_testInputImage == null || string.IsNullOrEmpty(_testInputImage.CloudId))
        {
            _testVideoErrorResultCode = null;
            TestVideoState = "error";
            return;
        }
        // A failed validation returns here without touching TestVideoState.
        if (!ValidateMotionInputs()) return;
        // Test de uretim oncesi girdilerin cloud'a ulasmis olmasini bekler.
        if (!await WaitForMotionInputUploadsAsync(false))
        {
            // Uploads that did not reach the cloud set only the input error key, and
            // TestVideoState keeps its previous value.
            MotionInputErrorKey = "MotionInputUploadPending";
            return;
        }
        // Incrementing the token makes every earlier run still in flight stale, and isCurrentRun
        // later compares this value and the modal epoch.
        int runToken = ++_testRunToken;
        int modalEpoch = _modalEpoch;
        // Only edit mode ties the run to a stored item, and 0 stands for a new, unsaved form.
        int runEditingLocalId = IsEditMode ? _editingMotionVideoLocalId : 0;
        int runInputImageLocalId = _testInputImage?.LocalId ?? 0;
        string runInputSource = _testInputSource;
        // Analitik: model, kaynak, deneme kredisi + uretim suresi
        AiMotionModelType runModelType = NewVideoModelType;
        bool runHasGenerativePrompt = !string.IsNullOrEmpty(NewVideoGenerativePrompt);
        GenerativeImageSourceType runGenerativeSource = NewVideoGenerativeSourceType;
        double runTestCredits = RequiredTestCredits;
        DateTime runStartedAt = DateTime.UtcNow;
        var job = StartTestJob(runEditingLocalId);
        // The using declaration disposes the guard on every exit from here on, including the early
        // returns after failed pre-transforms.
        using var jobGuard = job == null ? (IDisposable?)null : _testQueue!.Guard(job);
        TestVideoState = "generating";
        TestVideoErrorMessage = "";
        _testVideoContentRejected = false;
        _testVideoErrorResultCode = null;
        ShowResultLightbox = false;
        TestVideoResultUrl = "";
        // The counter is captured right after it starts, so every stop below cancels this run's
        // counter and not one a newer run started.
        StartElapsedCounter();
        CancellationTokenSource? runElapsedCts = _testElapsedCts;
        // Test icin interaktif prompt degerleri; on donusumler ve motion
        // istegi ayni degerlerle calisir.
        var testInteractiveParameters = InteractivePromptTestValues.BuildIfNeeded(
            TestPromptNeeds, TestValues);

        var frameInput = _testInputImage;
        // Without keyframe support no middle or end frames are processed, and ToList takes its own
        // copy of the middle list for this run.
        var middleToTest = SupportsKeyframes ? _middleImages.ToList() : new List<MotionInputMediaItem>();
        var endToTest = SupportsKeyframes ? _endImage : null;
        // A null task means the frame needs no pre-transform and keeps its own CloudId when the
        // frame ids are assembled.
        var middleFrameTasks = middleToTest.Select(ProcessFrameTestAsync).ToList();
        var endFrameTask = endToTest != null ? ProcessFrameTestAsync(endToTest) : null;
        // For example, two middle frames of which one has a task, and no end frame, give true and
        // log middleGenerated=1/2.
        bool anyGeneratedFrame = middleFrameTasks.Any(t => t != null) || endFrameTask != null;
        if (anyGeneratedFrame)
            Trace.WriteLine($"[AIMOTFRAME] TEST frames basladi: middleGenerated={middleFrameTasks.Count(t => t != null)}/{middleToTest.Count} endGenerated={endFrameTask != null}");

        var motionInput = _testInputImage!;
        // The effect or prompt pre-transform runs while the frame tasks continue in the
        // background. When no runner is set, the original test image stays the motion input.
        if (IsGenerativeSourceAiEffect && !string.IsNullOrEmpty(SelectedSourceAiEffectCloudId))
        {
            if (AiEffectSourceRunner != null)
            {
                var (pre, code, _) = await AiEffectSourceRunner(SelectedSourceAiEffectCloudId!, motionInput, testInteractiveParameters);
                // A result without a CloudId counts as failure, and its code becomes the test
                // error.
                if (pre == null || string.IsNullOrEmpty(pre.CloudId)) { StopElapsedCounter(runElapsedCts); SetPreTransformTestError(code); return; }
                motionInput = pre;
            }
        }
        else if (IsGenerativeSourcePrompt)
        {
            string? prompt = NewVideoGenerativePrompt?.Trim();
            // The trimmed prompt must be longer than 3 characters, so "abc" skips the
            // pre-transform and the original image is animated.
            if (!string.IsNullOrEmpty(prompt) && prompt.Length > 3 && GenerativePreTransformRunner != null)
            {
                var (pre, code, _) = await GenerativePreTransformRunner(prompt, motionInput, testInteractiveParameters);
                if (pre == null || string.IsNullOrEmpty(pre.CloudId)) { StopElapsedCounter(runElapsedCts); SetPreTransformTestError(code); return; }
                motionInput = pre;
            }
        }

        List<string>? frameMiddle = null;
        string? frameEnd = null;
        if (anyGeneratedFrame)
        {
            var pending = middleFrameTasks.Where(t => t != null).Select(t => t!).ToList();
            if (endFrameTask != null) pending.Add(endFrameTask);
            await Task.WhenAll(pending);
            // The first failure in list order wins: middle frames in order, then the end frame.
            var failed = pending.FirstOrDefault(t => t.Result.image == null || string.IsNullOrEmpty(t.Result.image.CloudId));
            if (failed != null)
            {
                Trace.WriteLine($"[AIMOTFRAME] TEST frame pre-transform FAILED code={failed.Result.resultCode ?? "<yok>"} → test error, motion kosmadi");
                StopElapsedCounter(runElapsedCts);
                SetPreTransformTestError(failed.Result.resultCode);
                return;
            }
            // For example, middle frames [A, B] where only B had a task yield [A.CloudId, B's
            // generated CloudId].
            frameMiddle = middleToTest.Select((m, i) => middleFrameTasks[i] != null ? middleFrameTasks[i]!.Result.image!.CloudId : m.CloudId).ToList();
            // Null when there is no end frame. Otherwise it is the generated image's id when a
            // task ran, else the end image's own id.
            frameEnd = endToTest == null ? null : endFrameTask != null ? endFrameTask.Result.image!.CloudId : endToTest.CloudId;
            Trace.WriteLine($"[AIMOTFRAME] TEST frames hazir: middle=[{string.Join(",", frameMiddle)}] end={frameEnd ?? "<yok>"}");
        }

        // The DTO describes the form as it would be saved, and the pre-transformed input and
        // generated frame ids travel separately on the request.
        var vm = new AiMotionVideoCreateEditViewModel
        {
            Name = NewVideoName.Trim(),
            Prompt = NewVideoPrompt,
            IsPublic = NewVideoIsPublic,
            GenerativeImagePrompt = IsGenerativeSourcePrompt ? NewVideoGenerativePrompt : "",
            SelectedGenerativeImageSourceType = NewVideoGenerativeSourceType,
            GenerativeImageAiEffectCloudId = IsGenerativeSourceAiEffect ? SelectedSourceAiEffectCloudId : null,
            GenerativeImageAiEffectName = IsGenerativeSourceAiEffect ? SelectedSourceAiEffectName : null,
            GenerativeImageAiEffectCoverLocalId = IsGenerativeSourceAiEffect ? SelectedSourceAiEffectCoverLocalId : 0,
            ModelType = NewVideoModelType,
            Duration = DurationForSave,
            Quality = QualityForSave,
            AspectRatio = AspectRatioForSave,
            GenerateAudio = AudioForSave,
            InputVideoCloudId = InputVideoCloudIdForSave,
            MiddleImageCloudIds = MiddleImageCloudIdsForSave,
            EndImageCloudId = EndImageCloudIdForSave,
            MiddleFrames = MiddleFramesForSave,
            EndFrame = EndFrameForSave,
            ReferenceImageCloudIds = ReferenceImageCloudIdsForSave,
            ReferenceVideoCloudIds = ReferenceVideoCloudIdsForSave
        };
        // The width and height come from the original test image, not from a pre-transformed
        // motionInput.
        var testRunRequest = new AiMotionVideoGenerateRunRequest
        {
            Data = vm.GetDtoModel(),
            InputImageCloudId = motionInput.CloudId,
            InputParameters = new AiMotionVideoGenerateInputParameters
            {
                Width = frameInput!.Width,
                Height = frameInput.Height
            },
            InteractivePromptParameters = testInteractiveParameters,
            FrameMiddleImageCloudIds = frameMiddle,
            FrameEndImageCloudId = frameEnd
        };
        var entity = _aiMotionVideoService.GenerateResult(-1);
        // The request and the possibly pre-transformed input are attached to the entity before
        // RunResult starts it.
        _aiMotionVideoService.SetRequest(entity, testRunRequest);
        _aiMotionVideoService.SetInputImage(entity, motionInput);

        var tcs = new TaskCompletionSource<AiMotionVideoGenerateResultLocalEntity>();
        // The callback is bridged into an awaitable task, and TrySetResult ignores any further
        // callback.
        _aiMotionVideoService.RunResult(entity, r => tcs.TrySetResult(r));
        var result = await tcs.Task;

        StopElapsedCounter(runElapsedCts);
        // Eski bir calismanin gec gelen yaniti ekrani degistirmesin; su an
        // gosterilen yalniz YENI denemenin sonuclarini alir.
        bool isCurrentRun = runToken == _testRunToken && modalEpoch == _modalEpoch;
        // Success needs both IsSuccess and a positive media id, so a success without media reports
        // "error" and, for the current run, shows the error state.
        string analyticsState = result.IsSuccess && result.ResultMediaLocalId > 0 ? "done" : "error";
        if (result.IsSuccess && result.ResultMediaLocalId > 0)
        {
            // Sonuc video saklanir (ResultMediaLocalId kartin "Son test"i ve
            // lightbox icin).
            if (isCurrentRun)
                _testResultEntity = result;
            // MediaHelper yoksa url bos kalir ve lightbox acilmaz
            string playbackUrl = MediaHelper?.GetVideoStreamUrl(result.ResultMediaLocalId) ?? "";
            // A stale run still had its result stored on the card below but changes nothing on
            // screen.
            if (isCurrentRun)
            {
                TestVideoResultUrl = playbackUrl;
                TestVideoState = "done";
                ShowResultLightbox = !string.IsNullOrEmpty(playbackUrl);
            }
            // The job's item id is used when a job exists, otherwise the edited item id, and a new
            // unsaved form with 0 skips the card update.
            int savedItemLocalId = job?.ItemLocalId ?? runEditingLocalId;
            if (savedItemLocalId > 0)
            {
                // Kartin son test sonucu ve girdisi buluta senkronlanmadan kaydedilir.
                var savedEntity = _aiMotionVideoService.AiMotionVideoRepository.GetById(savedItemLocalId);
                if (savedEntity != null)
                {
                    savedEntity.LastTestMediaLocalId = result.ResultMediaLocalId;
                    // The input id captured at start is recorded, even if the user has since
                    // picked another test image.
                    savedEntity.LastTestInputImageLocalId = runInputImageLocalId;
                    _aiMotionVideoService.AiMotionVideoRepository.Update(savedEntity, skipChangeTracking: true);
                }
            }
        }
        else if (isCurrentRun)
        {
            _testVideoErrorResultCode = result.ResultCode.ToString();
            TestVideoState = "error";
            TestVideoErrorMessage = result.Message ?? "";
            _testVideoContentRejected = result.ResultCode == AiMotionVideoResultCode.ContentRejected;
        }
        // Called for stale runs too; isCurrentRun tells the job whether this run still owns the
        // screen.
        CompleteTestJob(job, result, result.ResultCode.ToString(), result.Message ?? "", isCurrentRun);
        string analyticsMessage = result.Message ?? "";
        // Telemetry messages are cut to their first 200 characters.
        if (analyticsMessage.Length > 200)
            analyticsMessage = analyticsMessage.Substring(0, 200);
        _telemetry.Log("ai_asset_test_generated", ("asset_type", AiAssetsTabId), ("state", analyticsState),
            ("result_code", result.ResultCode.ToString()), ("message", analyticsMessage),
            ("model_type", runModelType.ToString()),
            ("elapsed_seconds", (int)Math.Round((DateTime.UtcNow - runStartedAt).TotalSeconds)),
            ("has_generative_prompt", runHasGenerativePrompt),
            ("generative_source", runGenerativeSource.ToString()),
            ("test_credits", runTestCredits),
            ("input_source", runInputSource));
    }

    /// <summary>
    /// Cancels any running counter, then a background loop adds one to TestVideoElapsedSeconds per
    /// second until its token is cancelled. The cancellation exception that Task.Delay raises is
    /// swallowed.
    /// </summary>
    private void StartElapsedCounter(int startSeconds = 0)
    {
        _testElapsedCts?.Cancel();
        _testElapsedCts = new CancellationTokenSource();
        TestVideoElapsedSeconds = startSeconds;
        var token = _testElapsedCts.Token;
        _ = Task.Run(async () =>
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    await Task.Delay(1000, token);
                    TestVideoElapsedSeconds++;
                }
            }
            catch (OperationCanceledException) { }
        }, token);
    }

    // Verilen sayaci durdurur; alan yalniz hala bu sayaca aitse temizlenir,
    // boylece yeni bir calismanin sayaci kapatilmaz.
    private void StopElapsedCounter(CancellationTokenSource? cts)
    {
        cts?.Cancel();
        if (ReferenceEquals(cts, _testElapsedCts))
            _testElapsedCts = null;
    }

    /// <summary>
    /// Returns null when there is no test queue, so the caller then has no guard and passes null to
    /// CompleteTestJob. Otherwise it marks the started job as this view's own and drops any
    /// attached job.
    /// </summary>
    private AiAssetTestJob? StartTestJob(int editingLocalId)
    {
        if (_testQueue == null) return null;
        var job = _testQueue.Start(new AiAssetTestJob
        {
            TabId = AiAssetsTabId,
            Name = (NewVideoName ?? "").Trim(),
            ThumbUrl = MediaHelper?.GetMediaSrcSmall(_testInputImage?.LocalId ?? 0) ?? "",
            // Duzenleme denemesi kendi kartina baglanir
            ItemLocalId = editingLocalId,
            EstimatedSeconds = EstimatedGenerationTimeSeconds,
            // Snapshot yalniz yeni (kaydedilmemis) form icin tutulur
            FormSnapshot = editingLocalId > 0 ? null : BuildTestFormSnapshot()
        });
        _ownTestJob = job;
        _attachedTestJob = null;
        return job;
    }

    #endregion
}
