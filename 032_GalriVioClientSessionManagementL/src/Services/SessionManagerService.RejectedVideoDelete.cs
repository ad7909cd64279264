/*
 * Holds three session-manager tasks: deciding whether ending a paid session needs a confirmation
 * dialog, bringing the event gallery's observable collection into line with a fresh list of
 * session results, and hard-deleting a video the server rejected. The deletion runs in a fixed
 * order. It clears matching video settings, detaches capture records, strips the video from
 * session result media, and only then deletes the video record, so no stored reference is left
 * pointing at a missing row. A gallery refresh is requested only when some session result actually
 * changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using GalriVio.Client.CaptureLibrary.Models.Entities;
using GalriVio.Client.CaptureLibrary.Repositories;
using GalriVio.Client.CaptureLibrary.Services;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.LocalDatabaseLibrary.Repositories;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.MediaTransformersBaseLibrary.Models;
using GalriVio.Client.PrintLibrary.Interfaces;
using GalriVio.Client.PrintLibrary.Services;
using GalriVio.Client.SessionManagementLibrary.Data.Interfaces;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.SessionManagementLibrary.Data.Repositories;
using GalriVio.Client.SessionManagementLibrary.Models.ViewModels;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Interfaces;
using GalriVio.Client.TemplateManagementLibrary.Services;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.VideoProcessorLibrary.Models.Entities;
using GalriVio.Client.VideoProcessorLibrary.Services;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;

namespace GalriVio.Client.SessionManagementLibrary.Services
{
    public partial class SessionManagerService : IReferenceOwner, INotifyPropertyChanged, ISessionSyncHost, ISessionJobBoard, ITemplateSelectionSession, IPaymentSession
    {
        /// <summary>
        /// Returns true when the session may end at once. Returns false after showing a dialog, in
        /// which case the end callback is handed to the dialog next to the EndSession label rather
        /// than run here.
        /// </summary>
        async Task<bool> PromptConfirmPaymentRefundsAsync(bool timedOut, Func<Task> end)
        {
            // A timeout, or payment options that are null or inactive, skip the prompt entirely.
            if (timedOut || _currentSession.PaymentOptions?.PaymentActive != true)
                return true;

            // A limit of int.MaxValue counts as unlimited, so it never yields remaining prints.
            // For example, a limit of 5 with 2 prints left gives true.
            bool hasRemainingPrints = SessionPaymentLimit != int.MaxValue && RemainingSessionPaymentPrints > 0;
            // The session counts as paid only while its needs are not yet satisfied and the
            // price-paid flag is true.
            bool paid = !SessionNeedsSatisfied && _currentSession.PaymentResults?.SessionPricePaid == true;

            if (!paid && !hasRemainingPrints)
                return true;

            await _userNotifier.ShowDialogMessageAsync(
                UserDialogNotifierType.Info,
                _localization.GetTranslation("PaymentWillBeCanceledMessage", "Settings"),
                _localization.GetTranslation("AreYouSure", "Settings"),
                _localization.GetTranslation("EndSession", "Settings"),
                end,
                _localization.GetTranslation("ContinueSession", "Settings"),
                null);

            return false;
        }

        /// <summary>
        /// Edits the gallery in place instead of replacing it, so bound views only see removals,
        /// moves and inserts. Entries absent from the new list are removed first. A cursor then
        /// walks the new list, placing each entity's view model at the cursor position.
        /// </summary>
        void TryUpdateSessionResultGallery(List<SessionResultEntity> newSessionList, List<int> forceIds, UpdateRequest request, int pendingImportingCount)
        {
            SessionManagerService ths = this;
            var newIds = newSessionList.Select(x => x.LocalId).ToList();
            foreach (var item in ths.SessionResultsGalleryOfEvent.Where(x => !newIds.Contains(x.LocalId)).ToList())
                ths.SessionResultsGalleryOfEvent.Remove(item);
            var counter = 0;
            foreach (var newSessionEntity in newSessionList)
            {
                // A forceIds entry of -1, or a negative ForceChangeId, forces an update of every
                // entry found already in place.
                var updateSessionEntry = forceIds.Contains(newSessionEntity.LocalId) || forceIds.Contains(-1) || request.ForceChangeId < 0;
                // This fast path applies only when the sizes match and the entry at the cursor
                // already has the same LocalId. Otherwise the entry is moved or created.
                if (ths.SessionResultsGalleryOfEvent.Count == newSessionList.Count() && ths.SessionResultsGalleryOfEvent[counter].LocalId == newSessionEntity.LocalId)
                {
                    if (updateSessionEntry)
                    {
                        ths.SessionResultsGalleryOfEvent[counter].OrderId = counter;
                        ths.SessionResultsGalleryOfEvent[counter].UpdateSessionResult(newSessionEntity);
                    }
                    counter++;
                }
                else
                {
                    var existingItem = ths.SessionResultsGalleryOfEvent.Where(x => x.LocalId == newSessionEntity.LocalId).FirstOrDefault();
                    if (existingItem is not null)
                    {
                        var targetIndex = ths.SessionResultsGalleryOfEvent.IndexOf(existingItem);
                        // The existing view model is moved to the cursor position and only has its
                        // visual properties refreshed; its data is not replaced from the new
                        // entity.
                        ths.SessionResultsGalleryOfEvent.Move(targetIndex, counter);
                        ths.SessionResultsGalleryOfEvent[counter].OrderId = counter;
                        ths.SessionResultsGalleryOfEvent[counter].SetVisualPropertiesChanged();
                        counter++;
                    }
                    else
                    {
                        var newItem = new SessionResultViewModel(newSessionEntity);
                        newItem.OrderId = counter;
                        // Math.Min keeps the insert index within the collection when fewer entries
                        // exist than the cursor position.
                        ths.SessionResultsGalleryOfEvent.Insert(Math.Min(counter, ths.SessionResultsGalleryOfEvent.Count), newItem);
                        counter++;
                    }
                }
            }
            // The collection property is raised explicitly after all edits, then the pending
            // import count is published.
            ths.OnPropertyChanged(nameof(ths.SessionResultsGalleryOfEvent));
            ths.ImportingSessionCount = pendingImportingCount;
        }

        #region Video Delete Rejection Handling

        /// <summary>
        /// Sunucu tarafından reddedilen bir videoyu media olarak kullanan yerel kayıtları
        /// temizler (ayarlar, Capture kayıtları, SessionResult ResultMedias) ve
        /// video kaydını hard-siler.
        /// </summary>
        public async Task<RejectedVideoDeleteResult> HardDeleteRejectedVideoAsync(int videoLocalId)
        {
            // These lists are created up front so that even the early failure results carry empty,
            // non-null lists.
            var detachedCaptureIds = new List<int>();
            var cleanedSessionIds = new List<int>();

            var video = ((GalriVio.Client.LocalDatabaseLibrary.Repositories.BaseRepositorySQLite<VideoLocalEntity>) _videoService.Repository).GetById(videoLocalId);
            if (video is null)
                return new RejectedVideoDeleteResult(false, videoLocalId, null, 0, null, null, detachedCaptureIds, cleanedSessionIds, "Video not found");

            // Only videos flagged as rejected for invalid media are deleted. Any other video
            // returns a failed result with its details and nothing changed.
            if (!VideoCloudSyncService.IsRejectedAsInvalidMedia(video))
            {
                Trace.WriteLine($"[MEDIADELETE] RED: localId={videoLocalId} sunucu tarafindan reddedilmis bir video degil, silinmedi");
                return new RejectedVideoDeleteResult(false, videoLocalId, video.FileName, video.FileBytesSize, video.LocalSha256Hash, video.ProcessingError, detachedCaptureIds, cleanedSessionIds, "Not a rejected video");
            }

            var rejectionMessage = VideoCloudSyncService.RejectionMessageOf(video);

            // 1) Settings'teki FileSettingEntry referansları → temizle (LocalId -1)
            var clearedSettingKeys = new List<string>();
            // The keys are snapshotted with ToList because settings are saved while the loop runs.
            foreach (var key in _settingsService.GetAllKeys().ToList())
            {
                GalriVio.UserDataLibrary.Core.Models.SettingsEntry.FileSettingEntry? fileEntry;
                // Keys whose values cannot be read as a file setting entry throw and are skipped.
                try { fileEntry = _settingsService.GetValue<GalriVio.UserDataLibrary.Core.Models.SettingsEntry.FileSettingEntry>(key); }
                catch { continue; }

                if (fileEntry is null || fileEntry.Type != GalriVio.UserDataLibrary.Core.Enums.FileType.Video || fileEntry.LocalId != videoLocalId) continue;

                // For settings, LocalId -1 with an empty CloudId marks "no file". Captures below
                // use 0 instead.
                fileEntry.LocalId = -1;
                fileEntry.CloudId = "";
                await _settingsService.SaveSettingAsync(key, fileEntry);
                clearedSettingKeys.Add(key);
            }

            // 2) Capture kayıtları → video bağlantısını kaldır
            foreach (var capture in ((BaseRepositorySQLite<CaptureResultEntity>) _captureResultRepository).FindAll(x => x.ResultMediaLocalId == videoLocalId).ToList().Select(x => ((BaseRepositorySQLite<CaptureResultEntity>) _captureResultRepository).GetById(x.LocalId) ?? x).ToList())
            {
                // The capture is the freshly fetched record when GetById finds one, so the update
                // writes current data with the media link cleared.
                capture.ResultMediaLocalId = 0;
                capture.ResultMediaCloudId = null;
                ((CloudSyncableRepository<CaptureResultEntity>) _captureResultRepository).Update(capture, false);
                detachedCaptureIds.Add(capture.LocalId);
            }

            // 3) SessionResult ResultMedias → eşleşen child çıkar
            foreach (var session in ((BaseRepositorySQLite<SessionResultEntity>) _sessionRepository).FindAll(x => x.ResultMedias != null && x.ResultMedias.Any(m => m.MediaType == GalriVio.UserDataLibrary.Core.Models.Dto.MediaType.Video && m.LocalId == videoLocalId)).ToList().Select(x => ((BaseRepositorySQLite<SessionResultEntity>) _sessionRepository).GetById(x.LocalId) ?? x).ToList())
            {
                // RemoveAll drops every video child with this LocalId. A count of zero means the
                // re-fetched record no longer references the video, so no update is written.
                if (session.ResultMedias!.RemoveAll(m => m.MediaType == GalriVio.UserDataLibrary.Core.Models.Dto.MediaType.Video && m.LocalId == videoLocalId) <= 0)
                    continue;

                ((CloudSyncableRepository<SessionResultEntity>) _sessionRepository).Update(session, false);
                cleanedSessionIds.Add(session.LocalId);
            }

            // 4) Video kaydı hard-silinir
            var (deleted, fileDeleted, error) = _videoService.Repository.HardDeleteRecordKeepingForeignFiles(videoLocalId);
            await Task.CompletedTask; // API uyumlu async imza

            // One trace line records the video's identity, the delete outcome and every affected
            // capture, session and setting key, for later auditing.
            Trace.WriteLine($"[MEDIADELETE] hard delete localId={videoLocalId} file={video.FileName} size={video.FileBytesSize}B sha={video.LocalSha256Hash} deleted={deleted} fileDeleted={fileDeleted} error={error} captures=[{string.Join(",", detachedCaptureIds)}] sessions=[{string.Join(",", cleanedSessionIds)}] settings=[{string.Join(",", clearedSettingKeys)}] reason={rejectionMessage}");

            // Passes -1 only when some session result lost media, since only those appear in the
            // gallery.
            if (cleanedSessionIds.Count > 0)
                RequestUpdateGalleryList(-1);

            // The result reports success from the record deletion alone. When it failed without an
            // error message, "Delete failed" is used, and the cleared setting keys are attached
            // either way.
            return new RejectedVideoDeleteResult(deleted, videoLocalId, video.FileName, video.FileBytesSize, video.LocalSha256Hash, rejectionMessage, detachedCaptureIds, cleanedSessionIds, deleted ? null : error ?? "Delete failed")
            {
                ClearedSettingKeys = clearedSettingKeys
            };
        }

        #endregion
    }
}
