using GalriVio.Client.AiMotionVideoLibrary.Models.Entities;
using GalriVio.Client.AiMotionVideoLibrary.Services;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.UserDataLibrary.Core.Enums;
using CommunityToolkit.Mvvm.ComponentModel;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.AiMotionVideoLibrary.UI.MAUI.Blazor.ViewModels
{
    public partial class AiVideoViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Uses the generated test result video as the cover of the asset in the create form.
        /// Clears any pending cover image because the cover slot holds one media at a time.
        /// </summary>
        public void UseTestResultAsCover()
        {
            // Prefer the in-memory result; in edit mode fall back to the motion-video
            // entity's LastTestMediaLocalId.
            int resultLocalId = 0;
            // Prefer the in-memory result. In edit mode, fall back to the entity's stored last
            // test result.
            if (_testResultEntity != null && _testResultEntity.ResultMediaLocalId > 0)
            {
                resultLocalId = _testResultEntity.ResultMediaLocalId;
            }
            else if (IsEditMode)
            {
                var motionVideoEntity = _aiMotionVideoService.AiMotionVideoRepository.GetById(_editingMotionVideoLocalId);
                if (motionVideoEntity != null && motionVideoEntity.LastTestMediaLocalId > 0)
                {
                    resultLocalId = motionVideoEntity.LastTestMediaLocalId;
                }
            }

            // A local id of zero or below means no test result exists.
            if (resultLocalId <= 0)
            {
                _telemetry.Log("ai_asset_cover_set", ("asset_type", AiAssetsTabId), ("cover_source", "test_result"), ("outcome", "no_result"));
                return;
            }

            var resultVideoEntity = _videoService.Repository.GetById(resultLocalId);
            if (resultVideoEntity == null)
            {
                _telemetry.Log("ai_asset_cover_set", ("asset_type", AiAssetsTabId), ("cover_source", "test_result"), ("outcome", "video_missing"));
                return;
            }

            // The cover slot holds one media, so a video cover replaces any pending image and
            // undoes an earlier explicit removal.
            _pendingCoverVideo = resultVideoEntity;
            _pendingCoverImage = null;
            _coverExplicitlyRemoved = false;
            // Must run after the pending fields are set, because the URL is resolved from them.
            NewVideoCoverUrl = ResolveCoverPreviewUrl();
            // Raised by hand after the pending cover fields change.
            OnPropertyChanged(nameof(HasCoverMedia));
            OnPropertyChanged(nameof(NewVideoCoverIsVideo));
            _telemetry.Log("ai_asset_cover_set", ("asset_type", AiAssetsTabId), ("cover_source", "test_result"), ("outcome", "applied"), ("cover_kind", "video"), ("cover_cloud_ready", !string.IsNullOrEmpty(resultVideoEntity.CloudId)));
        }

        public async Task DownloadTestResultAsync()
        {
            int resultLocalId = 0;
            if (_testResultEntity != null && _testResultEntity.ResultMediaLocalId > 0)
            {
                resultLocalId = _testResultEntity.ResultMediaLocalId;
            }
            else if (IsEditMode)
            {
                // Fall back to the motion-video entity's LastTestMediaLocalId.
                var motionVideoEntity = _aiMotionVideoService.AiMotionVideoRepository.GetById(_editingMotionVideoLocalId);
                if (motionVideoEntity != null && motionVideoEntity.LastTestMediaLocalId > 0)
                {
                    resultLocalId = motionVideoEntity.LastTestMediaLocalId;
                }
            }

            // With no result id there is nothing to save, and the method returns quietly.
            if (resultLocalId <= 0) return;

            var resultVideoEntity = _videoService.Repository.GetById(resultLocalId);
            var localPath = resultVideoEntity?.LocalPath;
            // A missing or deleted local file also ends the download with no message.
            if (string.IsNullOrEmpty(localPath) || !FileHelper.Exists(localPath)) return;

            var extension = Path.GetExtension(localPath).ToLowerInvariant();
            // Example: local id 42 with path "clip.MP4" gives "video-test-result-42.mp4".
            var fileName = $"video-test-result-{resultLocalId}{extension}";

            // Hand the on-disk result off to the platform's save flow.
            using var stream = FileHelper.OpenRead(localPath);
            // The stream is disposed only after SaveAsync completes.
            await _fileSaveService.SaveAsync(fileName, stream);
        }

        /// <summary>
        /// Returns the preview URL for the pending cover: the video stream URL for a video
        /// cover, the media source URL for an image cover, or an empty string.
        /// </summary>
        private string ResolveCoverPreviewUrl()
        {
            // A video cover wins over an image cover. Ids of zero or below count as no cover, and
            // a null MediaHelper gives an empty URL.
            if (_pendingCoverVideo != null && _pendingCoverVideo.LocalId > 0)
            {
                return MediaHelper?.GetVideoStreamUrl(_pendingCoverVideo.LocalId) ?? "";
            }
            if (_pendingCoverImage != null && _pendingCoverImage.LocalId > 0)
            {
                return MediaHelper?.GetMediaSrc(_pendingCoverImage.LocalId, FileType.Image) ?? "";
            }
            return "";
        }

        // --- Account-grounded test-input default: "Save as my default" affordance ---

        /// <summary>
        /// Drives the "Save this photo as my default" affordance in the motion test section.
        /// Shown only when the current test input is a user upload or a restored input that
        /// is not already the account default.
        /// </summary>
        public bool CanSaveTestInputAsDefault
        {
            get
            {
                if (_accountSettings == null || _testInputImage == null) return false;
                if (_testInputSource != TestInputSourceUserUpload
                    && _testInputSource != TestInputSourceRestored) return false;
                // A photo with no CloudId yet can still be offered, because the save waits for the
                // upload first.
                return string.IsNullOrEmpty(_testInputImage.CloudId)
                    || _testInputImage.CloudId != _userDefaultTestInputCloudId;
            }
        }

        /// <summary>True while the first test input is being resolved from the account
        /// settings, so the page can show a placeholder instead of the sample.</summary>
        public bool IsResolvingDefaultTestInput
        {
            get => _isResolvingDefaultTestInput;
            private set
            {
                // Skip the notification when the value is unchanged.
                if (_isResolvingDefaultTestInput == value) return;
                _isResolvingDefaultTestInput = value;
                OnPropertyChanged(nameof(IsResolvingDefaultTestInput));
            }
        }

        /// <summary>
        /// Resolves the first test input: the account default photo when one is set and can
        /// be imported, otherwise the bundled sample photo.
        /// </summary>
        private async Task ImportInitialTestInputAsync()
        {
            // Each resolution takes a new version. Any await that finds the counter moved on means
            // a newer resolution or a user pick has started, so this one must not write state.
            var version = ++_userDefaultApplyVersion;
            // The placeholder is shown only when an account default could apply.
            IsResolvingDefaultTestInput = _accountSettings != null;
            try
            {
                await ImportInitialTestInputCoreAsync(version);
            }
            finally
            {
                // Only clear if no newer resolution has started in the meantime.
                if (version == _userDefaultApplyVersion)
                {
                    IsResolvingDefaultTestInput = false;
                }
            }
        }

        private async Task ImportInitialTestInputCoreAsync(int version)
        {
            // The account default, when it exists, beats the sample.
            if (_accountSettings != null)
            {
                // This key must match the one written by SaveTestInputAsDefaultAsync.
                var cloudId = await _accountSettings.GetFileCloudIdAsync("AiMotionVideoDefaultTestInputImage");
                if (version != _userDefaultApplyVersion) return; // user already replaced the input

                // Cached even when empty; CanSaveTestInputAsDefault compares against it.
                _userDefaultTestInputCloudId = cloudId;
                // Only fill an empty input in an open create modal; closing the modal drops the
                // import.
                if (!string.IsNullOrEmpty(cloudId) && ShowCreateModal && _testInputImage == null)
                {
                    var result = await _imageService.ImportFromCloudByCloudIdAsync(cloudId, true, false);
                    var image = result.Success ? result.Image : null;
                    if (image != null)
                    {
                        if (string.IsNullOrEmpty(image.LocalPath))
                        {
                            await WaitForImageSyncAsync(image, i => !string.IsNullOrEmpty(i.LocalPath));
                        }
                        // Re-check after the import and sync awaits. Closing the modal, a user
                        // pick or a newer resolution during the pull all leave the input as it is.
                        if (version != _userDefaultApplyVersion || !ShowCreateModal || _testInputImage != null)
                        {
                            return; // user replaced the input while pulling — don't overwrite
                        }
                        _testInputImage = image;
                        // A restored account default is not offered for saving again.
                        _testInputSource = TestInputSourceUserDefault;
                        NewVideoInputPhotoUrl = MediaHelper?.GetMediaSrcFullSize(image.LocalId) ?? "";
                        Trace.WriteLine($"[DEFAULTINPUT] motion applied cid={cloudId} localId={image.LocalId}");
                        return;
                    }
                    Trace.WriteLine($"[DEFAULTINPUT] motion import failed cid={cloudId} msg={result.Message}");
                }
            }

            // Reached when there is no account default, its import failed, or the modal was
            // closed. The same staleness checks apply before falling back to the sample.
            if (version != _userDefaultApplyVersion || !ShowCreateModal || _testInputImage != null)
            {
                return;
            }
            // Clear the placeholder before the sample import, which can itself wait up to 30 s for
            // upload, so the page shows the sample instead of the placeholder. The finally in the
            // caller would clear it only after that wait.
            IsResolvingDefaultTestInput = false;
            await ImportDefaultTestInputImageAsync();
        }

        /// <summary>Awaits an image reaching a predicate state (local file present / cloud id assigned).
        /// The predicate is re-checked after subscribing to close the subscribe-before-set race;
        /// waiting is capped at 30 s.</summary>
        private static async Task<bool> WaitForImageSyncAsync(ImageLocalEntity image, Func<ImageLocalEntity, bool> done)
        {
            if (done(image))
            {
                return true;
            }

            var tcs = new TaskCompletionSource<bool>();
            EventHandler handler = (_, _) => tcs.TrySetResult(true);
            image.SyncCompleted += handler;
            try
            {
                // Re-check after subscribing: if the state was reached between the first check and
                // the subscription, no SyncCompleted would arrive and the wait would run the full
                // 30 s.
                if (done(image))
                {
                    tcs.TrySetResult(true);
                }
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                using var _ = cts.Token.Register(() => tcs.TrySetResult(false));
                await tcs.Task;
            }
            finally
            {
                image.SyncCompleted -= handler;
            }
            // The result comes from re-running the predicate, not from the task. A SyncCompleted
            // that did not satisfy it yields false, and a timeout that races with completion can
            // still yield true.
            return done(image);
        }

        /// <summary>Explicitly adopts the current test input as the account default. Requires
        /// the image to be cloud-synced before saving the account setting. Returns false when
        /// the cloud id isn't available.</summary>
        public async Task<bool> SaveTestInputAsDefaultAsync()
        {
            if (_accountSettings == null || _testInputImage == null) return false;
            var image = _testInputImage; // capture — save the image the user SAW, not a later replacement

            // Saving needs a CloudId; if the upload does not finish within 30 s, nothing is
            // written and false is returned.
            if (!await WaitForImageSyncAsync(image, i => !string.IsNullOrEmpty(i.CloudId)))
            {
                return false;
            }

            var ok = await _accountSettings.SetFileAsync(
                "AiMotionVideoDefaultTestInputImage", image.CloudId, FileType.Image);
            if (ok)
            {
                // Update the cached id only on success, so CanSaveTestInputAsDefault keeps
                // offering the save after a failure.
                _userDefaultTestInputCloudId = image.CloudId;
            }
            _telemetry.Log("ai_asset_test_input_default_saved", ("asset_type", AiAssetsTabId), ("outcome", ok ? "saved" : "failed"));
            return ok;
        }

        private void PromoteEditorUpload(ImageLocalEntity image)
        {
            // An image already marked high priority or already in the cloud needs no second
            // Update.
            if (image == null || image.HighPriority || !string.IsNullOrEmpty(image.CloudId))
            {
                return;
            }

            image.HighPriority = true;
            _imageService.Repository.Update(image, skipChangeTracking: false);
        }

        private void PromoteEditorUpload(VideoLocalEntity video)
        {
            if (video == null || video.HighPriority || !string.IsNullOrEmpty(video.CloudId))
            {
                return;
            }

            video.HighPriority = true;
            _videoService.Repository.Update(video, skipChangeTracking: false);
        }

        private async Task ImportDefaultTestInputImageAsync()
        {
            var version = _userDefaultApplyVersion;
            var relativeSamplePath = _settingsService.GetValue<string>("AiSampleTestImagePath");
            var webPath = string.IsNullOrWhiteSpace(relativeSamplePath)
                ? "img/ai-sample/test-photo.jpg"
                : relativeSamplePath.Trim().TrimStart('/');
            // Try the path under wwwroot first, then the bare file name. For the fallback path
            // that is "wwwroot/img/ai-sample/test-photo.jpg", then "test-photo.jpg".
            var imageResult = await _imageService.ImportFromResources("wwwroot/" + webPath);
            if (!imageResult.Success || imageResult.Image == null)
            {
                imageResult = await _imageService.ImportFromResources(Path.GetFileName(webPath));
            }

            if (!imageResult.Success || imageResult.Image == null)
            {
                // Sample file missing from the resource bundle: leave the test input empty.
                return;
            }
            if (version != _userDefaultApplyVersion || !ShowCreateModal || _testInputImage != null) return;

            _testInputImage = imageResult.Image;
            // The sample is never offered as the account default, since CanSaveTestInputAsDefault
            // accepts only uploads and restored inputs.
            _testInputSource = TestInputSourceDefaultSample;
            PromoteEditorUpload(_testInputImage);
            NewVideoInputPhotoUrl = MediaHelper?.GetMediaSrcFullSize(_testInputImage.LocalId) ?? "";

            // Wait for cloud sync to assign CloudId before allowing Run
            if (string.IsNullOrEmpty(_testInputImage.CloudId))
            {
                // Waits up to 30 s for the upload. On timeout the task resolves false and the
                // method continues without a CloudId.
                var syncedTcs = new TaskCompletionSource<bool>();
                EventHandler? syncedHandler = null;
                syncedHandler = (_, _) => { _testInputImage.SyncCompleted -= syncedHandler; syncedTcs.TrySetResult(true); };
                _testInputImage.SyncCompleted += syncedHandler;
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
                {
                    cts.Token.Register(() => syncedTcs.TrySetResult(false));
                    await syncedTcs.Task;
                }
            }

            // Refresh URL now that CloudId may be assigned (picks up downloaded version)
            NewVideoInputPhotoUrl = MediaHelper?.GetMediaSrcFullSize(_testInputImage.LocalId) ?? "";
        }

        public void CloseCreateModal()
        {
            ShowResultLightbox = false;
            // Closing the modal also stops an in-flight default resolution from applying its
            // image.
            ShowCreateModal = false;
            NewVideoNameError = false;
            NewVideoPromptError = false;
        }

        /// <summary>
        /// True while <see cref="ImportTestInputImageAsync"/> is awaiting the new user-picked
        /// test photo's cloud upload.
        /// </summary>
        public bool IsTestInputUploading
        {
            get => _isTestInputUploading;
            private set
            {
                if (_isTestInputUploading == value)
                {
                    return;
                }
                _isTestInputUploading = value;
                OnPropertyChanged(nameof(IsTestInputUploading));
            }
        }

        public async Task<string> ImportTestInputImageAsync(string filePath)
        {
            var result = _imageService.ImportFromLocalPath(filePath);
            if (!result.Success || result.Image == null)
            {
                _telemetry.Log("ai_asset_test_input_picked", ("asset_type", AiAssetsTabId), ("outcome", "import_failed"));
                return "";
            }

            _testInputImage = result.Image;
            // A user pick enables "Save as my default" once a photo is present.
            _testInputSource = TestInputSourceUserUpload;

            // Mark the pick high priority and sync it, so its upload is not queued behind other
            // media.
            if (!_testInputImage.HighPriority)
            {
                _testInputImage.HighPriority = true;
                _imageService.Repository.Update(_testInputImage, skipChangeTracking: false);
            }

            // Wait for cloud sync to assign CloudId before allowing Run.
            if (string.IsNullOrEmpty(_testInputImage.CloudId))
            {
                // Lets the page show upload progress while the CloudId is awaited.
                IsTestInputUploading = true;
                try
                {
                    var syncedTcs = new TaskCompletionSource<bool>();
                    EventHandler? syncedHandler = null;
                    syncedHandler = (_, _) => { _testInputImage.SyncCompleted -= syncedHandler; syncedTcs.TrySetResult(true); };
                    _testInputImage.SyncCompleted += syncedHandler;
                    // Same subscribe-then-recheck as WaitForImageSyncAsync, so an upload that
                    // finished just before subscribing does not cost the full 30 s.
                    if (!string.IsNullOrEmpty(_testInputImage.CloudId))
                    {
                        syncedTcs.TrySetResult(true);
                    }
                    // On timeout the pick still succeeds; telemetry then reports the upload as
                    // pending.
                    using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
                    using (cts.Token.Register(() => syncedTcs.TrySetResult(false)))
                    {
                        await syncedTcs.Task;
                    }
                }
                finally
                {
                    IsTestInputUploading = false;
                }
            }

            _telemetry.Log("ai_asset_test_input_picked", ("asset_type", AiAssetsTabId), ("outcome", "imported"), ("upload", string.IsNullOrEmpty(_testInputImage.CloudId) ? "pending" : "uploaded"));
            // An empty string means the import failed.
            return MediaHelper?.GetMediaSrcFullSize(_testInputImage.LocalId) ?? "";
        }

        public void LogTestInputPickerCancelled()
        {
            _telemetry.Log("ai_asset_test_input_picked", ("asset_type", AiAssetsTabId), ("outcome", "picker_cancelled"));
        }
    }
}
