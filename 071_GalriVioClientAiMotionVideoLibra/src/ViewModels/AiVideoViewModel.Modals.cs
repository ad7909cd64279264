/*
 * Backs the AI motion video screen's modals. It prices each model card in credits and handles the
 * browse modal's multi-select of library motions. It reorders, removes and favorites the motions
 * attached to the current event, and fills the create form for new, edit and clone flows. It also
 * manages the form's cover media. State is shared through fields: _selectedBrowseIds across browse
 * actions, _editingMotionVideoLocalId for edit mode, the test fields, and the _pendingCoverImage,
 * _pendingCoverVideo and _coverExplicitlyRemoved trio. Each cover change sets those fields before
 * NewVideoCoverUrl is resolved and the derived cover properties are raised.
 */
using GalriVio.AiEffectLibrary.Core.Models.Dto;
using GalriVio.AiMotionVideoLibrary.Core.Enums;
using GalriVio.AiMotionVideoLibrary.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using GalriVio.AiMotionVideoLibrary.Core.Models.Api;
using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.AiMotionVideoLibrary.Models.ViewModels;
using GalriVio.Client.AiMotionVideoLibrary.Services;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.SettingsLibrary.UI.MAUI.Blazor.Services;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.AiMotionVideoLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Enums;
using GalriVio.UserDataLibrary.Core.Models.Dto;
using GalriVio.Client.ImageProcessorLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.AppInformationLibrary.Interfaces;

namespace GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.ViewModels;

public partial class AiVideoViewModel : ObservableObject, IDisposable
{
   // ── Model + quality selection ────────────────────────────────────────────

   public float GetModelCredits(AiMotionModelType m) =>
      CreditsForModel(m, isTestRequest: false);

   /// <summary>
   /// The selected card is priced from SelectedModel, so its current quality applies. Any other
   /// card is priced from a model built with DefaultQualityFor(m), without audio and without
   /// reference video seconds, because isSelected is false for it.
   /// </summary>
   private float CreditsForModel(AiMotionModelType m, bool isTestRequest)
   {
      bool isSel = m == _newVideoModelType;
      AiMotionModel model = isSel ? SelectedModel : AiMotionModel.GetAiMotionModel(m, DefaultQualityFor(m));
      // Seconds come from EffectiveSecondsFor for the model being priced, so unselected cards are
      // not priced with the selected model's duration by this call.
      int seconds = EffectiveSecondsFor(model);
      // Audio only applies to the actively-selected card.
      bool audio = isSel && _newVideoGenerateAudio;
      // isSel is passed on so CreditsFor adds reference video seconds only for the active card.
      return CreditsFor(model, seconds, isTestRequest, audio, isSel);
   }

   /// <summary>
   /// Single source of truth for the credit cost shown on a card + the Required pill.
   /// </summary>
   private float CreditsFor(AiMotionModel model, int seconds, bool isTestRequest, bool generateAudio, bool isSelected)
   {
      // Reference video seconds count only for the selected card, and only when its model supports
      // reference videos. Every other case uses 0, which takes the plain pricing path.
      double videoSec = isSelected && model.SupportsReferenceVideos ? TotalReferenceVideoSeconds : 0;
      // When videoSec is zero or negative, pricing goes through GetRequiredCredits, which is the
      // only branch that receives the audio flag. The video-input branch below is called without
      // it.
      if (videoSec <= 0) return model.GetRequiredCredits(seconds, isTestRequest, generateAudio);
      return model.GetRequiredCreditsWithVideoInputs(seconds, isTestRequest, videoSec);
   }

   /// <summary>
   /// Enum values without an explicit label fall back to their enum name.
   /// </summary>
   public string GetModelDisplayName(AiMotionModelType m) => m switch
   {
      AiMotionModelType.GalriVio => "GalriVio",
      AiMotionModelType.Wan3 => "Wan 3.0",
      AiMotionModelType.Kling4 => "Kling 4.0",
      AiMotionModelType.GeminiOmni => "Gemini Omni",
      _ => m.ToString()
   };

   /// <summary>
   /// Estimated wall-clock seconds for the current model + clip length.
   /// </summary>
   public int EstimatedGenerationTimeSeconds =>
      SelectedModel.GetEstimatedGenerationTimeSeconds(EffectiveDurationSeconds);

   /// <summary>
   /// Both required-credit properties price SelectedModel with isSelected true, so reference video
   /// seconds and the audio toggle are included, matching the selected card's figure.
   /// </summary>
   public float RequiredTestCredits => CreditsFor(SelectedModel, EffectiveDurationSeconds, isTestRequest: true, generateAudio: _newVideoGenerateAudio, isSelected: true);
   public float RequiredCredits => CreditsFor(SelectedModel, EffectiveDurationSeconds, isTestRequest: false, generateAudio: _newVideoGenerateAudio, isSelected: true);

   /// <summary>
   /// The display values round down by flooring before the cast. For example, 12.7 credits shows as
   /// 12.
   /// </summary>
   public int RequiredTestCreditsDisplay => (int)Math.Floor(RequiredTestCredits);
   public int RequiredCreditsDisplay => (int)Math.Floor(RequiredCredits);
   public int GetModelCreditsDisplay(AiMotionModelType m) => (int)Math.Floor(CreditsForModel(m, false));

   // ── Browse ────────────────────────────────────────────────────────────────

   public void OpenBrowseModal()
   {
      // Each open resets to the "my" tab and clears any previous selection. It then asks the
      // service to refresh the default gallery, the favorites list (with -1 as the id) and the
      // editor motions before showing the modal.
      BrowseTab = "my";
      _selectedBrowseIds.Clear();
      _aiMotionVideoService.RequestUpdateDefaultAiMotionsGalleryList();
      _aiMotionVideoService.RequestUpdateFavoritesAiMotionVideosGalleryList(-1);
      _aiMotionVideoService.RequestGetEditorMotions();
      ShowBrowseModal = true;
   }

   public void CloseBrowseModal()
   {
      _selectedBrowseIds.Clear();
      // SelectedBrowseCount is derived from the set, so it has to be raised by hand after the set
      // is cleared.
      OnPropertyChanged(nameof(SelectedBrowseCount));
      ShowBrowseModal = false;
   }

   public void ToggleBrowseSelection(AiMotionVideoPopupViewModel item)
   {
      // HashSet-style Remove returns false when the id is absent, so one call toggles it. An id
      // can therefore never be selected twice.
      if (!_selectedBrowseIds.Remove(item.LocalId))
         _selectedBrowseIds.Add(item.LocalId);
      OnPropertyChanged(nameof(SelectedBrowseCount));
   }

   public void AddSelectedVideos()
   {
      foreach (var id in _selectedBrowseIds)
         _aiMotionVideoService.AddAiMotionVideoToCurrentEventByAiMotionVideoId(id);
      // The telemetry count is read before CloseBrowseModal clears the set. Reversing these two
      // calls would always log a count of 0.
      _telemetry.Log("ai_video_added_to_event", ("count", _selectedBrowseIds.Count), ("active_video_total", TotalCount));
      CloseBrowseModal();
   }

   /// <summary>
   /// Deletes the selected library entries. Skips default /
   /// non-user-owned motions. Distinct from merely removing them from the current event.
   /// </summary>
   public async Task DeleteSelectedFromLibraryAsync()
   {
      // Snapshots the ids so the loop does not enumerate the live selection across each await.
      var ids = _selectedBrowseIds.ToList();
      foreach (int id in ids)
      {
         var motion = _aiMotionVideoService.AiMotionVideoRepository.GetById(id);
         // Skips ids with no stored row, default motions, and motions not owned by the current
         // user. These stay in the library untouched.
         if (motion == null || motion.IsDefault || !motion.IsOwnedByUser(AiMotionVideoService.CurrentUserId))
            continue;
         await _aiMotionVideoService.DeleteAsync(motion);
      }
      // The whole selection is cleared afterwards, including ids that were skipped above.
      _selectedBrowseIds.Clear();
      OnPropertyChanged(nameof(SelectedBrowseCount));
   }

   // ── Active videos ─────────────────────────────────────────────────────────

   public void RemoveVideo(AiMotionVideoCurrentEventViewModel item)
      => _aiMotionVideoService.DeleteFromCurrentEventByJuncId(item.EffectEventJunc.LocalId);

   public void RemoveAllVideos()
   {
      // Iterates over a copy so the loop is not enumerating ActiveVideos while each entry is being
      // removed from the event.
      foreach (var item in ActiveVideos.ToList())
         _aiMotionVideoService.DeleteFromCurrentEventByJuncId(item.EffectEventJunc.LocalId);
   }

   public void ToggleFavorite(AiMotionVideoCurrentEventViewModel item)
   {
      // Turning a favorite on stamps FavoritedTime in UTC. Turning it off leaves the previous
      // timestamp in place.
      item.AiMotionVideo.Favorite = !item.AiMotionVideo.Favorite;
      if (item.AiMotionVideo.Favorite)
         item.AiMotionVideo.FavoritedTime = DateTime.UtcNow;
      _aiMotionVideoService.AiMotionVideoRepository.Update(item.AiMotionVideo, false);
      // The favorites gallery refresh is requested with this motion's LocalId after the repository
      // update.
      _aiMotionVideoService.RequestUpdateFavoritesAiMotionVideosGalleryList(item.AiMotionVideo.LocalId);
   }

   public void ToggleFavorite(AiMotionVideoPopupViewModel item)
   {
      item.AiMotionVideo.Favorite = !item.AiMotionVideo.Favorite;
      if (item.AiMotionVideo.Favorite)
         item.AiMotionVideo.FavoritedTime = DateTime.UtcNow;
      _aiMotionVideoService.AiMotionVideoRepository.Update(item.AiMotionVideo, false);
      _aiMotionVideoService.RequestUpdateFavoritesAiMotionVideosGalleryList(item.AiMotionVideo.LocalId);
      // Unlike the current-event overload, the popup item also refreshes its own visual
      // properties.
      item.SetVisualPropertiesChanged();
   }

   public void ReorderVideo(int fromIndex, int toIndex)
   {
      // Does nothing when either index is outside ActiveVideos or the two indices are equal. For
      // example, with 3 videos, moving from 0 to 3 is ignored.
      if (fromIndex < 0 || fromIndex >= ActiveVideos.Count ||
          toIndex < 0 || toIndex >= ActiveVideos.Count || fromIndex == toIndex) return;
      var item = ActiveVideos[fromIndex];
      // The move is keyed by the event junction's LocalId, not by the motion's id, and the target
      // index is passed with force: true.
      _aiMotionVideoService.PutOrderToOtherAiMotionVideoOrder(
         item.EffectEventJunc.LocalId, toIndex, force: true);
   }

   // ── Edit / Clone mode ─────────────────────────────────────────────────────

   public bool IsEditMode => _editingMotionVideoLocalId > 0;
   public bool IsCloneMode
   {
      // SetProperty raises the change notification only when the value actually changes.
      get => _isCloneMode;
      set => SetProperty(ref _isCloneMode, value);
   }

   /// <summary>Opens the create modal for a brand-new motion.</summary>
   public void OpenCreateModal()
   {
      // -1 keeps IsEditMode false, because that property requires an id above zero.
      _editingMotionVideoLocalId = -1;
      IsCloneMode = false;
      NewVideoName = "";
      NewVideoPrompt = "";
      NewVideoGenerativePrompt = "";
      NewVideoGenerativeSourceType = GenerativeImageSourceType.Prompt;
      SetSourceAiEffect("", "", 0);
      NewVideoInputPhotoUrl = "";
      TestVideoState = "";
      TestVideoErrorMessage = "";
      _testVideoContentRejected = false;
      _testVideoErrorResultCode = null;
      TestVideoResultUrl = "";
      NewVideoCoverUrl = "";
      NewVideoIsPublic = false;
      // The model type resets to the enum's default value, and the quality to that model's default
      // quality.
      NewVideoModelType = default;
      NewVideoQuality = DefaultQualityFor(default(AiMotionModelType));
      NewVideoAspectRatio = AiMotionAspectRatio.Landscape16x9;
      NewVideoGenerateAudio = false;
      NewVideoDuration = 5;
      _referenceVideo = null;
      // Reference video and motion inputs are cleared together, so no inputs carry over from an
      // earlier edit.
      ClearMotionInputs();
      NewVideoNameError = false;
      NewVideoPromptError = false;
      _testInputImage = null;
      _testInputSource = TestInputSourceDefaultSample;
      _testResultEntity = null;
      _pendingCoverImage = null;
      _pendingCoverVideo = null;
      _coverExplicitlyRemoved = false;
      // The cover fields were assigned directly rather than through properties, so the derived
      // cover properties are raised here.
      OnPropertyChanged(nameof(HasCoverMedia));
      OnPropertyChanged(nameof(NewVideoCoverIsVideo));
      ShowCreateModal = true;
      // The initial test input is imported without awaiting. The modal is already shown while the
      // import runs, and the discarded task is not observed here.
      _ = ImportInitialTestInputAsync();
   }

   /// <summary>
   /// Opens the create modal pre-populated from an existing motion for editing.
   /// </summary>
   public void OpenEditModal(AiMotionVideoCurrentEventViewModel item)
   {
      // A null item, or an item with no motion, leaves the modal closed and the state unchanged.
      if (item?.AiMotionVideo == null)
         return;
      var motion = item.AiMotionVideo;
      // Storing the motion's LocalId switches IsEditMode on for as long as that id is above zero.
      _editingMotionVideoLocalId = motion.LocalId;
      IsCloneMode = false;
      NewVideoName = motion.Name ?? string.Empty;
      NewVideoPrompt = motion.Prompt ?? string.Empty;
      NewVideoGenerativePrompt = motion.GenerativeImagePrompt ?? string.Empty;
      NewVideoGenerativeSourceType = motion.SelectedGenerativeImageSourceType;
      SetSourceAiEffect(motion.GenerativeImageAiEffectCloudId,
         motion.GenerativeImageAiEffectName, motion.GenerativeImageAiEffectCoverLocalId);
      NewVideoIsPublic = motion.IsPublic;
      NewVideoModelType = motion.ModelType;
      // Null stored values fall back to the model's default quality, 16:9 landscape, no audio, and
      // 5 seconds below.
      NewVideoQuality = motion.Quality ?? DefaultQualityFor(motion.ModelType);
      NewVideoAspectRatio = motion.AspectRatio ?? AiMotionAspectRatio.Landscape16x9;
      NewVideoGenerateAudio = motion.GenerateAudio ?? false;
      LoadReferenceVideo(motion.InputVideoLocalId);
      LoadMotionInputs(motion);
      NewVideoDuration = motion.Duration ?? 5;
      // Only restore NewVideoInputPhotoUrl if Edit / Clone is going to preserve the
      // motion's saved test input (which happens when there's a real saved test input
      // image already).
      NewVideoInputPhotoUrl = "";
      TestVideoState = "";
      TestVideoErrorMessage = "";
      _testVideoContentRejected = false;
      _testVideoErrorResultCode = null;
      TestVideoResultUrl = "";
      // NewVideoCoverUrl is resolved after _pendingCoverVideo/_pendingCoverImage are set, below.
      NewVideoNameError = false;
      NewVideoPromptError = false;
      _testInputImage = null;
      _testInputSource = TestInputSourceDefaultSample;
      _testResultEntity = null;
      // A previous test result is shown only when it has a stream URL. If MediaHelper is null the
      // URL is empty and TestVideoState stays "".
      if (motion.LastTestMediaLocalId > 0)
      {
         TestVideoResultUrl = MediaHelper?.GetVideoStreamUrl(motion.LastTestMediaLocalId) ?? "";
         if (!string.IsNullOrEmpty(TestVideoResultUrl))
            TestVideoState = "done";
      }

      // Restore cover media (image or video) — populates the matching _pendingCover*
      // field BEFORE the URL/IsVideo snapshot below, so the initial state of HasCoverMedia
      // and NewVideoCoverIsVideo reflects the loaded media. An explicit user "remove" only
      // takes effect afterwards via RemoveCoverMedia, so this branch never sets
      // _coverExplicitlyRemoved.
      _pendingCoverImage = null;
      _pendingCoverVideo = null;
      _coverExplicitlyRemoved = false;
      // CoverMediaType picks the repository: Video reads the video store and anything else reads
      // the image store. A missing row leaves both pending fields null.
      if (motion.CoverMediaLocalId > 0)
      {
         if (motion.CoverMediaType == MediaType.Video)
         {
            var loadedVideo = _videoService.Repository.GetById(motion.CoverMediaLocalId);
            if (loadedVideo != null) _pendingCoverVideo = loadedVideo;
         }
         else
         {
            var loadedImage = _imageService.Repository.GetById(motion.CoverMediaLocalId);
            if (loadedImage != null) _pendingCoverImage = loadedImage;
         }
      }

      // Snapshot url + IsVideo for binding now that the pending fields reflect reality.
      NewVideoCoverUrl = ResolveCoverPreviewUrl();
      OnPropertyChanged(nameof(HasCoverMedia));
      OnPropertyChanged(nameof(NewVideoCoverIsVideo));

      ShowCreateModal = true;

      // Reload the saved test input image if we have one; otherwise fall back to
      // ImportInitialTestInputAsync.
      if (motion.LastTestInputImageLocalId > 0)
      {
         var img = _imageService.Repository.GetById(motion.LastTestInputImageLocalId);
         if (img != null)
         {
            _testInputImage = img;
            _testInputSource = TestInputSourceRestored;
            NewVideoInputPhotoUrl = MediaHelper?.GetMediaSrcFullSize(img.LocalId) ?? "";
         }
      }
      if (_testInputImage == null)
         _ = ImportInitialTestInputAsync();

      // Bind to the in-flight or most-recent test job for this motion.
      AttachToTestJob(_testQueue?.FindLatest(AiAssetsTabId, motion.LocalId));
   }

   /// <summary>Opens the create modal pre-populated from an existing motion for cloning (opens unsaved).</summary>
   public void OpenCloneModal(AiMotionVideoCurrentEventViewModel item)
   {
      if (item?.AiMotionVideo == null)
         return;
      var motion = item.AiMotionVideo;
      // The clone is named after the source, for example "Sunset" becomes "Sunset (Copy)".
      OpenUnsavedFormFrom(motion, motion.Name + " (Copy)", isCloneMode: true);
   }

   /// <summary>
   /// Replaces the modal state with an unsaved create form pre-filled from
   /// <paramref name="motion"/>. Nothing is persisted here.
   /// </summary>
   private void OpenUnsavedFormFrom(AiMotionVideoLocalEntity motion, string name, bool isCloneMode)
   {
      // Unlike OpenEditModal, this path restores neither the previous test result nor an attached
      // test job, so the form starts with no test output.
      _editingMotionVideoLocalId = -1;   // unsaved-form sentinel
      IsCloneMode = isCloneMode;
      NewVideoName = name;
      NewVideoPrompt = motion.Prompt ?? string.Empty;
      NewVideoGenerativePrompt = motion.GenerativeImagePrompt ?? string.Empty;
      NewVideoGenerativeSourceType = motion.SelectedGenerativeImageSourceType;
      SetSourceAiEffect(motion.GenerativeImageAiEffectCloudId,
         motion.GenerativeImageAiEffectName, motion.GenerativeImageAiEffectCoverLocalId);
      NewVideoIsPublic = motion.IsPublic;
      NewVideoModelType = motion.ModelType;
      NewVideoQuality = motion.Quality ?? DefaultQualityFor(motion.ModelType);
      NewVideoAspectRatio = motion.AspectRatio ?? AiMotionAspectRatio.Landscape16x9;
      NewVideoGenerateAudio = motion.GenerateAudio ?? false;
      LoadReferenceVideo(motion.InputVideoLocalId);
      LoadMotionInputs(motion);
      NewVideoDuration = motion.Duration ?? 5;
      NewVideoNameError = false;
      NewVideoPromptError = false;

      // Reset test state — we haven't run a test in this fresh-form context.
      TestVideoState = "";
      TestVideoErrorMessage = "";
      _testVideoContentRejected = false;
      _testVideoErrorResultCode = null;
      TestVideoResultUrl = "";
      _testInputImage = null;
      _testInputSource = TestInputSourceDefaultSample;
      _testResultEntity = null;

      // Restore cover media (image or video) as the modal's initial pending pick.
      // Rows with CoverMediaLocalId=0 leave both pending fields null.
      _pendingCoverImage = null;
      _pendingCoverVideo = null;
      _coverExplicitlyRemoved = false;
      // Uses the same cover lookup as OpenEditModal. A missing repository row leaves the form
      // without a cover rather than failing.
      if (motion.CoverMediaLocalId > 0)
      {
         if (motion.CoverMediaType == MediaType.Video)
         {
            var loadedVideo = _videoService.Repository.GetById(motion.CoverMediaLocalId);
            if (loadedVideo != null) _pendingCoverVideo = loadedVideo;
         }
         else
         {
            var loadedImage = _imageService.Repository.GetById(motion.CoverMediaLocalId);
            if (loadedImage != null) _pendingCoverImage = loadedImage;
         }
      }

      NewVideoCoverUrl = ResolveCoverPreviewUrl();
      OnPropertyChanged(nameof(HasCoverMedia));
      OnPropertyChanged(nameof(NewVideoCoverIsVideo));

      ShowCreateModal = true;

      // Input test photo — same fallback chain as OpenEditModal: prefer the motion's saved
      // test input; otherwise let ImportInitialTestInputAsync provide one.
      NewVideoInputPhotoUrl = "";
      if (motion.LastTestInputImageLocalId > 0)
      {
         var img = _imageService.Repository.GetById(motion.LastTestInputImageLocalId);
         if (img != null)
         {
            _testInputImage = img;
            _testInputSource = TestInputSourceRestored;
            NewVideoInputPhotoUrl = MediaHelper?.GetMediaSrcFullSize(img.LocalId) ?? "";
         }
      }
      if (_testInputImage == null)
         _ = ImportInitialTestInputAsync();
   }

   // ── Cover media ───────────────────────────────────────────────────────────

   public Task ImportCoverImageAsync(string filePath)
   {
      // Runs synchronously and returns a completed task. The finally block resets
      // IsCoverMediaImporting even when the import throws.
      IsCoverMediaImporting = true;
      try
      {
         var result = _imageService.ImportFromLocalPath(filePath);
         // On a failed import the existing pending cover is kept as it was; only an import_failed
         // event is logged.
         if (!result.Success || result.Image == null)
         {
            _telemetry.Log("ai_asset_cover_set", ("asset_type", AiAssetsTabId), ("cover_source", "upload"),
               ("outcome", "import_failed"), ("cover_kind", "image"));
            return Task.CompletedTask;
         }
         // An image cover replaces any pending video and cancels an earlier explicit removal, so
         // at most one pending cover is ever set.
         _pendingCoverImage = result.Image;
         PromoteEditorUpload(_pendingCoverImage);
         _pendingCoverVideo = null;
         _coverExplicitlyRemoved = false;
         _telemetry.Log("ai_asset_cover_set", ("asset_type", AiAssetsTabId), ("cover_source", "upload"),
            ("outcome", "applied"), ("cover_kind", "image"),
            ("cover_cloud_ready", !string.IsNullOrEmpty(result.Image.CloudId)));
         NewVideoCoverUrl = ResolveCoverPreviewUrl();
         OnPropertyChanged(nameof(HasCoverMedia));
         OnPropertyChanged(nameof(NewVideoCoverIsVideo));
         return Task.CompletedTask;
      }
      finally
      {
         IsCoverMediaImporting = false;
      }
   }

   public Task ImportCoverVideoAsync(string filePath)
   {
      IsCoverMediaImporting = true;
      try
      {
         var result = _videoService.ImportFileFromLocalPath(filePath);
         // The pattern match both checks the type and binds the file, so a successful import that
         // is not a VideoLocalEntity is treated as a failure.
         if (!result.Success || result.File is not VideoLocalEntity video)
         {
            _telemetry.Log("ai_asset_cover_set", ("asset_type", AiAssetsTabId), ("cover_source", "upload"),
               ("outcome", "import_failed"), ("cover_kind", "video"));
            return Task.CompletedTask;
         }
         _pendingCoverVideo = video;
         PromoteEditorUpload(_pendingCoverVideo);
         // The mirror of the image path: a pending video clears any pending image.
         _pendingCoverImage = null;
         _coverExplicitlyRemoved = false;
         _telemetry.Log("ai_asset_cover_set", ("asset_type", AiAssetsTabId), ("cover_source", "upload"),
            ("outcome", "applied"), ("cover_kind", "video"),
            ("cover_cloud_ready", !string.IsNullOrEmpty(video.CloudId)));
         NewVideoCoverUrl = ResolveCoverPreviewUrl();
         OnPropertyChanged(nameof(HasCoverMedia));
         OnPropertyChanged(nameof(NewVideoCoverIsVideo));
         return Task.CompletedTask;
      }
      finally
      {
         IsCoverMediaImporting = false;
      }
   }

   public void RemoveCoverMedia()
   {
      _pendingCoverImage = null;
      _pendingCoverVideo = null;
      // Records that the user removed the cover on purpose, as distinct from a form that never had
      // a cover. The URL is cleared directly rather than resolved.
      _coverExplicitlyRemoved = true;
      NewVideoCoverUrl = "";
      _telemetry.Log("ai_asset_cover_set", ("asset_type", AiAssetsTabId), ("cover_source", "upload"),
         ("outcome", "removed"));
      OnPropertyChanged(nameof(HasCoverMedia));
      OnPropertyChanged(nameof(NewVideoCoverIsVideo));
   }

   public bool CanUseTestResultAsCover
   {
      get
      {
         // A test result with stored media qualifies first. Failing that, only edit mode checks
         // the saved motion's LastTestMediaLocalId, so create and clone forms without a fresh test
         // return false.
         if (_testResultEntity != null && _testResultEntity.ResultMediaLocalId > 0)
            return true;
         if (IsEditMode)
         {
            var motion = _aiMotionVideoService.AiMotionVideoRepository.GetById(_editingMotionVideoLocalId);
            return motion != null && motion.LastTestMediaLocalId > 0;
         }
         return false;
      }
   }
}
