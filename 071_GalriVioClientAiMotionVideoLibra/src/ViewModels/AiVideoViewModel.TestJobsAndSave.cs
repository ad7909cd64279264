/*
 * Runs the test-generation jobs and the save path of the AI motion video create/edit form. Test
 * jobs live in a shared queue. CompleteTestJob records a job's outcome there; OpenTestJob and
 * AttachToTestJob bring a job back into the modal; OnTestJobCompleted and ApplyTestJobOutcome copy
 * a finished job into the form's test-video fields. SaveNewVideo validates the form and waits for
 * input uploads, then either updates the edited entity in place or creates a new one, on a
 * background task, from BuildCreateEditVmForSave. After either save, the Attach helpers hand media
 * still lacking a cloud id to the service, and BindRunningTestJobTo points a running test job at
 * the saved item.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.AiMotionVideoLibrary.Core.Enums;
using GalriVio.AiMotionVideoLibrary.Core.Models;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.AiMotionVideoLibrary.Models.ViewModels;
using GalriVio.Client.AiMotionVideoLibrary.Services;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
namespace GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.ViewModels;
public partial class AiVideoViewModel :ObservableObject,IDisposable
{
    /// <summary>
    /// Captures the current form as an unsaved entity plus the clone flag, so OpenTestJob can
    /// rebuild the form for a job whose item was never saved; a missing test input image is stored
    /// as 0.
    /// </summary>
    private TestFormSnapshot BuildTestFormSnapshot()
        => new(new AiMotionVideoLocalEntity(BuildCreateEditVmForSave())
            {
                LastTestInputImageLocalId = _testInputImage?.LocalId ?? 0
            },
            IsCloneMode);

    /// <summary>
    /// Success needs both IsSuccess and a positive ResultMediaLocalId, so a result flagged
    /// successful but with media id 0 is recorded as a failure. On success the failure fields are
    /// cleared. On failure a text key is derived only when a failure code exists. Nothing is
    /// recorded if the job or the queue is null.
    /// </summary>
    private void CompleteTestJob(AiAssetTestJob job, AiMotionVideoGenerateResultLocalEntity? result,
        string? failureCode, string? failureMessage, bool shownInWindow)
    {
        if (job == null || _testQueue == null)
            return;
        var success = result is { IsSuccess: true, ResultMediaLocalId: > 0 };
        job.Result = result;
        job.FailureCode = success ? null : failureCode;
        job.FailureMessage = success ? "" : failureMessage;
        job.FailureTextKey = success || string.IsNullOrEmpty(failureCode)
            ? null
            : AiFailureMessageKeys.ForOperatorTest(failureCode);
        _testQueue.Complete(job, success, shownInWindow);
    }

    /// <summary>
    /// The attached job is preferred over the own job. Only a running job is rebound. Storing the
    /// saved item's local id lets OpenTestJob later find the item in ActiveVideos and open the edit
    /// modal instead of a snapshot. The job name is replaced only by a non-blank item name.
    /// </summary>
    private void BindRunningTestJobTo(AiMotionVideoLocalEntity? motion)
    {
        var job = _attachedTestJob ?? _ownTestJob;
        if (job == null || motion == null || job.State != AiAssetTestState.Running)
            return;
        job.ItemLocalId = motion.LocalId;
        if (!string.IsNullOrWhiteSpace(motion.Name))
            job.Name = motion.Name;
    }

    /// <summary>
    /// Ignored while the create modal is already open. The lookup order is: a saved item found in
    /// ActiveVideos opens the edit modal; otherwise a form snapshot reopens the unsaved form and
    /// reattaches the job; otherwise the job is dismissed with reason "open_missing".
    /// </summary>
    public void OpenTestJob(AiAssetTestJob job)
    {
        if (job == null || ShowCreateModal)
            return;
        if (job.State == AiAssetTestState.Running)
            _testQueue?.LogReopenedWhileRunning(job);

        var motion = job.ItemLocalId > 0
            ? ActiveVideos.FirstOrDefault(v => v.AiMotionVideo?.LocalId == job.ItemLocalId)
            : null;
        if (motion != null)
        {
            OpenEditModal(motion);
            return;
        }

        if (job.FormSnapshot is TestFormSnapshot snapshot)
        {
            OpenUnsavedFormFrom(snapshot.Form, snapshot.Form.Name ?? string.Empty, snapshot.IsCloneMode);
            AttachToTestJob(job);
            return;
        }

        Trace.WriteLine($"[AITESTQUEUE] video satiri acilamadi: oge etkinlikte yok item={job.ItemLocalId} state={job.State}");
        _testQueue?.Dismiss(job, "open_missing");
    }

    /// <summary>
    /// For a running job, _attachedTestJob stays set so that OnTestJobCompleted can match it later.
    /// The test-video UI is reset to "generating" and the elapsed counter resumes from the job's
    /// start.
    /// </summary>
    private void AttachToTestJob(AiAssetTestJob job)
    {
        if (job == null) return;
        _attachedTestJob = job;
        if (job.State == AiAssetTestState.Running)
        {
            TestVideoErrorMessage = "";
            _testVideoContentRejected = false;
            _testVideoErrorResultCode = null;
            ShowResultLightbox = false;
            TestVideoResultUrl = "";
            TestVideoState = "generating";
            // Truncated whole seconds since start, for example 42.7 s gives 42; Math.Max turns a
            // start time in the future into 0.
            var elapsed = (int)Math.Max(0, (DateTime.UtcNow - job.StartedAtUtc).TotalSeconds);
            StartElapsedCounter(elapsed);
            if (job.State == AiAssetTestState.Running)
                return;
        }
        // A job that is no longer running is detached, its outcome is shown without opening the
        // preview, and it is removed from the queue with reason "open".
        _attachedTestJob = null;
        ApplyTestJobOutcome(job, openPreview: false);
        _testQueue?.Dismiss(job, "open");
    }

    /// <summary>
    /// Queue callback. It applies only while the modal is open and the job is the very instance
    /// attached, compared by reference rather than by id. The attachment is cleared before the
    /// outcome is applied, and the preview may open.
    /// </summary>
    public void OnTestJobCompleted(AiAssetTestJob job)
    {
        if (job == null || !ShowCreateModal || !ReferenceEquals(job, _attachedTestJob))
            return;
        _attachedTestJob = null;
        ApplyTestJobOutcome(job, openPreview: true);
        job.MarkShownInWindow();
    }

    /// <summary>
    /// Stops the elapsed counter first, then sets either the done or the error state. The done
    /// branch needs state Done and a Result of the motion-video result type with a positive media
    /// id. A Done job whose Result is of another type falls into the error branch.
    /// </summary>
    private void ApplyTestJobOutcome(AiAssetTestJob job, bool openPreview)
    {
        StopElapsedCounter(_testElapsedCts);
        var result = job.Result as AiMotionVideoGenerateResultLocalEntity;
        if (job.State == AiAssetTestState.Done
            && result is { ResultMediaLocalId: > 0 })
        {
            _testResultEntity = result;
            // With no MediaHelper the url is empty, which keeps the lightbox closed below.
            var url = MediaHelper?.GetVideoStreamUrl(result.ResultMediaLocalId) ?? "";
            TestVideoErrorMessage = "";
            _testVideoContentRejected = false;
            _testVideoErrorResultCode = null;
            TestVideoResultUrl = url;
            TestVideoState = "done";
            ShowResultLightbox = openPreview && !string.IsNullOrEmpty(url);
        }
        else
        {
            _testVideoErrorResultCode = job.FailureCode;
            TestVideoErrorMessage = job.FailureMessage ?? "";
            // Only the exact code "ContentRejected" sets the rejection flag.
            _testVideoContentRejected = job.FailureCode == "ContentRejected";
            ShowResultLightbox = false;
            TestVideoResultUrl = "";
            TestVideoState = "error";
        }
    }

    /// <summary>
    /// Closing the tab also closes the create modal if it is open.
    /// </summary>
    public void OnTabClosed()
    {
        if (ShowCreateModal)
            CloseCreateModal();
    }

    /// <summary>
    /// Shared by the create path and by BuildTestFormSnapshot. The generative prompt is kept only
    /// when the source is a prompt, and the AI-effect fields only when the source is an AI effect;
    /// otherwise they become "", null or 0. A null name becomes "" before trimming. The cover is
    /// applied last.
    /// </summary>
    private AiMotionVideoCreateEditViewModel BuildCreateEditVmForSave()
    {
        var vm = new AiMotionVideoCreateEditViewModel
        {
            Name = (NewVideoName ?? "").Trim(),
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
            InputVideoLocalId = InputVideoLocalIdForSave,
            MiddleImageCloudIds = MiddleImageCloudIdsForSave,
            EndImageCloudId = EndImageCloudIdForSave,
            MiddleFrames = MiddleFramesForSave,
            EndFrame = EndFrameForSave,
            ReferenceImageCloudIds = ReferenceImageCloudIdsForSave,
            ReferenceVideoCloudIds = ReferenceVideoCloudIdsForSave,
            MiddleImageLocalIds = MiddleImageLocalIdsForSave,
            EndImageLocalId = EndImageLocalIdForSave,
            ReferenceImageLocalIds = ReferenceImageLocalIdsForSave,
            ReferenceVideoLocalIds = ReferenceVideoLocalIdsForSave
        };
        ApplyCoverToCreateEditVm(vm);
        return vm;
    }

    /// <summary>
    /// Returns true only after a successful save that closes the modal. Both error flags are set
    /// before returning, so a missing name and a missing prompt are flagged together.
    /// </summary>
    public async Task<bool> SaveNewVideo()
    {
        NewVideoNameError = string.IsNullOrWhiteSpace(NewVideoName);
        NewVideoPromptError = string.IsNullOrWhiteSpace(NewVideoPrompt);
        if (NewVideoNameError || NewVideoPromptError)
            return false;
        if (!ValidateMotionInputs())
            return false;
        // When the uploads do not finish, the save stops and sets an error key for the form.
        if (!await WaitForMotionInputUploadsAsync(true))
        {
            MotionInputErrorKey = "MotionInputUploadPending";
            return false;
        }

        // If the edited entity is no longer in the repository, nothing is updated, but telemetry
        // is still logged, the modal closes and true is returned.
        if (IsEditMode)
        {
            var existing = _aiMotionVideoService.AiMotionVideoRepository.GetById(_editingMotionVideoLocalId);
            if (existing != null)
            {
                existing.Name = NewVideoName.Trim();
                existing.Prompt = NewVideoPrompt;
                existing.GenerativeImagePrompt = IsGenerativeSourcePrompt ? NewVideoGenerativePrompt : "";
                existing.SelectedGenerativeImageSourceType = NewVideoGenerativeSourceType;
                existing.GenerativeImageAiEffectCloudId = IsGenerativeSourceAiEffect ? SelectedSourceAiEffectCloudId : null;
                existing.GenerativeImageAiEffectName = IsGenerativeSourceAiEffect ? SelectedSourceAiEffectName : null;
                existing.GenerativeImageAiEffectCoverLocalId = IsGenerativeSourceAiEffect ? SelectedSourceAiEffectCoverLocalId : 0;
                existing.IsPublic = NewVideoIsPublic;
                existing.ModelType = NewVideoModelType;
                existing.Duration = DurationForSave;
                existing.Quality = QualityForSave;
                existing.AspectRatio = AspectRatioForSave;
                existing.GenerateAudio = AudioForSave;
                // Cloud-id fields are overwritten only when the form supplies a non-null value, so
                // previously stored cloud ids survive. Local-id fields are always overwritten.
                if (InputVideoCloudIdForSave != null)
                    existing.InputVideoCloudId = InputVideoCloudIdForSave;
                existing.InputVideoLocalId = InputVideoLocalIdForSave;
                if (MiddleImageCloudIdsForSave != null) existing.MiddleImageCloudIds = MiddleImageCloudIdsForSave;
                if (EndImageCloudIdForSave != null) existing.EndImageCloudId = EndImageCloudIdForSave;
                if (MiddleFramesForSave != null) existing.MiddleFrames = MiddleFramesForSave;
                if (EndFrameForSave != null) existing.EndFrame = EndFrameForSave;
                if (ReferenceImageCloudIdsForSave != null) existing.ReferenceImageCloudIds = ReferenceImageCloudIdsForSave;
                if (ReferenceVideoCloudIdsForSave != null) existing.ReferenceVideoCloudIds = ReferenceVideoCloudIdsForSave;
                existing.MiddleImageLocalIds = MiddleImageLocalIdsForSave;
                existing.EndImageLocalId = EndImageLocalIdForSave;
                existing.ReferenceImageLocalIds = ReferenceImageLocalIdsForSave;
                existing.ReferenceVideoLocalIds = ReferenceVideoLocalIdsForSave;
                ApplyCoverToEntity(existing);
                // The entity is written before the pending-media helpers and the test-job binding
                // run on it.
                _aiMotionVideoService.AiMotionVideoRepository.Update(existing, false);
                AttachPendingCoverIfNeeded(existing);
                AttachPendingReferenceVideoIfNeeded(existing);
                AttachPendingMotionInputsIfNeeded(existing);
                BindRunningTestJobTo(existing);
            }

            _telemetry.Log("ai_video_edited", new (string, object)[]
            {
                ("mode", "edit"),
                ("model_type", NewVideoModelType.ToString()),
                ("is_public", NewVideoIsPublic),
                ("has_cover", HasCoverMedia),
                ("has_generative_prompt", !string.IsNullOrWhiteSpace(NewVideoGenerativePrompt))
            });
            CloseCreateModal();
            return true;
        }

        var createEditVm = BuildCreateEditVmForSave();

        // Read before Task.Run, so the background work uses the test result and input image as
        // they were at save time.
        var testResultMediaLocalId = _testResultEntity?.ResultMediaLocalId ?? 0;
        var testInputImageLocalId = _testInputImage?.LocalId ?? 0;
        AiMotionVideoLocalEntity? createdMotion = null;
        await Task.Run(async () =>
        {
            var repoResponse = await _aiMotionVideoService.GenerateNewAiMotionVideoAsync(
                createEditVm, null, false);
            if (repoResponse.Success && repoResponse.ResponseObject != null)
            {
                var motion = repoResponse.ResponseObject;
                createdMotion = motion;
                // Test media is linked only when a test produced a result. The input image id is
                // stored only together with that result.
                if (testResultMediaLocalId > 0)
                {
                    motion.LastTestMediaLocalId = testResultMediaLocalId;
                    if (testInputImageLocalId > 0)
                        motion.LastTestInputImageLocalId = testInputImageLocalId;
                    _aiMotionVideoService.AiMotionVideoRepository.Update(motion, false);
                }

            }
        });

        // The pending-media helpers and the job binding run after the background task, on the
        // entity it returned.
        if (createdMotion != null)
        {
            AttachPendingCoverIfNeeded(createdMotion);
            AttachPendingReferenceVideoIfNeeded(createdMotion);
            AttachPendingMotionInputsIfNeeded(createdMotion);
            BindRunningTestJobTo(createdMotion);
        }

        if (createdMotion != null)
        {
            _telemetry.Log("ai_video_created", new (string, object)[]
            {
                ("mode", IsCloneMode ? "clone" : "create"),
                ("model_type", NewVideoModelType.ToString()),
                ("is_public", NewVideoIsPublic),
                ("has_cover", HasCoverMedia),
                ("has_generative_prompt", !string.IsNullOrWhiteSpace(NewVideoGenerativePrompt))
            });
        }
        else
        {
            // A failed creation is logged and returns false, leaving the modal open.
            _telemetry.Log("ai_video_create_failed", new (string, object)[]
            {
                ("mode", IsCloneMode ? "clone" : "create"),
                ("model_type", NewVideoModelType.ToString())
            });
            return false;
        }

        CloseCreateModal();
        return true;
    }

    /// <summary>
    /// A non-positive id clears the reference video; listeners are notified in both cases.
    /// </summary>
    private void LoadReferenceVideo(int videoLocalId)
    {
        _referenceVideo = videoLocalId > 0 ? _videoService.Repository.GetById(videoLocalId) : null;
        NotifyReferenceVideoChanged();
    }

    /// <summary>
    /// Acts only when a reference video is required and selected, and it still has no cloud id; its
    /// local id is handed to the service for this motion.
    /// </summary>
    private void AttachPendingReferenceVideoIfNeeded(AiMotionVideoLocalEntity motion)
    {
        if (!RequiresReferenceVideo || _referenceVideo == null)
            return;
        if (!string.IsNullOrEmpty(_referenceVideo.CloudId))
            return;
        _aiMotionVideoService.AttachPendingInputVideoCloudIdSync(motion, _referenceVideo.LocalId);
    }

    private void AttachPendingMotionInputsIfNeeded(AiMotionVideoLocalEntity motion)
    {
        if (!HasPendingMotionInputUploads)
            return;
        _aiMotionVideoService.AttachPendingMotionInputMediaCloudIdSync(motion);
    }

    /// <summary>
    /// A pending video cover takes precedence over an image cover, and only a cover still lacking a
    /// cloud id is passed on.
    /// </summary>
    private void AttachPendingCoverIfNeeded(AiMotionVideoLocalEntity motion)
    {
        if (_pendingCoverVideo is { } cv && string.IsNullOrEmpty(cv.CloudId))
        {
            _aiMotionVideoService.AttachPendingCoverMediaCloudIdSync(motion, cv.LocalId, MediaType.Video);
            return;
        }
        if (_pendingCoverImage is { } ci && string.IsNullOrEmpty(ci.CloudId))
            _aiMotionVideoService.AttachPendingCoverMediaCloudIdSync(motion, ci.LocalId, MediaType.Image);
    }

    /// <summary>
    /// Precedence is a pending video cover, then a pending image cover, then an explicit removal,
    /// then a test result that has both a local and a cloud id. If none applies, the view model's
    /// cover fields are left as they are. The test-result case fills the cover ids but sets the
    /// option type to None.
    /// </summary>
    private void ApplyCoverToCreateEditVm(AiMotionVideoCreateEditViewModel vm)
    {
        if (_pendingCoverVideo is { } cv)
        {
            vm.CoverMediaLocalId = cv.LocalId;
            vm.CoverMediaCloudId = cv.CloudId ?? string.Empty;
            vm.CoverMediaType = FileType.Video;
            vm.SelectedCoverMediaOptionType = CoverMediaOptionType.FromStorage;
            return;
        }
        if (_pendingCoverImage is { } ci)
        {
            vm.CoverMediaLocalId = ci.LocalId;
            vm.CoverMediaCloudId = ci.CloudId ?? string.Empty;
            vm.CoverMediaType = FileType.Image;
            vm.SelectedCoverMediaOptionType = CoverMediaOptionType.FromStorage;
            return;
        }
        if (_coverExplicitlyRemoved)
        {
            vm.CoverMediaLocalId = 0;
            vm.CoverMediaCloudId = string.Empty;
            vm.CoverMediaType = FileType.Video;
            vm.SelectedCoverMediaOptionType = CoverMediaOptionType.None;
            return;
        }
        if (_testResultEntity is { ResultMediaLocalId: > 0, ResultMediaCloudId.Length: > 0 })
        {
            vm.CoverMediaLocalId = _testResultEntity.ResultMediaLocalId;
            vm.CoverMediaCloudId = _testResultEntity.ResultMediaCloudId;
            vm.CoverMediaType = FileType.Video;
            vm.SelectedCoverMediaOptionType = CoverMediaOptionType.None;
        }
    }
}
