/*
 * Manages face swap galleries in local storage: creating them, renaming them, setting cover
 * images, marking favorites, deleting them, and linking them to events through junction records.
 * Every change is written to the local repository first. Cloud work is put off: sync handlers fill
 * in cloud ids later, and deletes are posted to the API. The overrides of the base hooks for
 * junction add and remove keep cloud ids in step, reorder the event's galleries and request UI
 * list refreshes. Most methods end with refresh requests, so views reload after each write.
 */
using GalriVio.Client.ApiClientLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.CommonLibrary.Models;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.FaceSwapLibrary.Models.ViewModels;
using GalriVio.Client.FaceSwapLibrary.Repositories;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.FaceSwapLibrary.Core.Models.Api;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using GalriVio.FaceSwapLibrary.Core.Enums;
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GalriVio.Client.FaceSwapLibrary.Services
{
    public partial class FaceSwapGalleryService : JunctionBoundServiceBase<FaceSwapGalleryLocalEntity, FaceSwapGalleryEventJunctionLocalEntity>, INotifyPropertyChanged
    {
        #region "Abstract Methods Overrides"

        /// <summary>
        /// A junction stores the gallery's cloud id. If the gallery has none yet, the junction
        /// subscribes to the gallery's sync completion and is saved when that fires. Otherwise the
        /// cloud id is copied and saved at once. Both paths then reorder and refresh the same set
        /// of views.
        /// </summary>
        protected override async Task OnJunctionAddedAsync(FaceSwapGalleryEventJunctionLocalEntity junction, FaceSwapGalleryLocalEntity gallery, EntityDbInfo parentInfo)
        {
            if (!gallery.IsCloudObjectExist)
            {
                junction.GallerySyncCompleted += (s, e) =>
                {
                    // The sender is cast back to the junction entity, so the junction is saved in
                    // whatever state it holds when sync completes.
                    _junctionRepository.Update((FaceSwapGalleryEventJunctionLocalEntity)s!);
                };
                junction.AttachGallerySyncHandler(gallery);
            }
            else
            {
                junction.GalleryCloudId = gallery.CloudId;
                _junctionRepository.Update(junction);
            }

            // Reordering is awaited before the refresh requests, so the lists reload against the
            // new order.
            await UpdateGalleryOrderOfEvent();
            RequestUpdateCurrentGalleryPopup();
            RequestUpdateCurrentGalleryList(gallery.LocalId);
            RequestUpdateAllGalleries(gallery.LocalId);
            RequestUpdateFavoriteGalleries(gallery.LocalId);
        }

        /// <summary>
        /// The observable collection is changed on the UI dispatcher. Matching by GalleryLocalId
        /// removes every entry for that gallery, duplicates included.
        /// </summary>
        protected override async Task OnJunctionRemovedAsync(FaceSwapGalleryEventJunctionLocalEntity junction, FaceSwapGalleryLocalEntity gallery, int parentLocalId)
        {
            await _uiDispatcher.InvokeAsync(() =>
            {
                // ToList copies the matches first, so the collection is not changed while it is
                // being enumerated.
                foreach (var g in GalleriesOfCurrentEvent.Where(x => x.LocalId == junction.GalleryLocalId).ToList())
                {
                    GalleriesOfCurrentEvent.Remove(g);
                }
            });

            await UpdateGalleryOrderOfEvent();
            RequestUpdateCurrentGalleryPopup();
            RequestUpdateCurrentGalleryList(gallery.LocalId);
            RequestUpdateAllGalleries(gallery.LocalId);
            RequestUpdateFavoriteGalleries(gallery.LocalId);
        }

        /// <summary>
        /// Refreshes only when a new parent is set. Clearing the parent to null leaves the current
        /// lists as they are.
        /// </summary>
        protected override void OnCurrentParentChanged(EntityDbInfo? oldParent, EntityDbInfo? newParent)
        {
            if (newParent is not null)
            {
                RequestUpdateCurrentGalleryList();
                RequestUpdateCurrentGalleryPopup();
                RequestGetCurrentEventGalleries();
            }
        }

        /// <summary>
        /// forceUpdateLocalId is passed on to the list refresh. The default of -1 names no
        /// particular gallery.
        /// </summary>
        public override void RequestUpdateItemsOfCurrentParent(int forceUpdateLocalId = -1)
        {
            RequestUpdateCurrentGalleryList(forceUpdateLocalId);
            RequestUpdateCurrentGalleryPopup();
        }

        #endregion

        #region "Methods"

        public FaceSwapGalleryLocalEntity? CurrentGallery => _currentGallery;

        /// <summary>
        /// If the lookup finds nothing, a null gallery is passed on. That clears the current
        /// gallery and raises the event with null.
        /// </summary>
        public void SetCurrentGallery(int galleryLocalId)
        {
            var gallery = _galleryRepository.GetById(galleryLocalId);
            SetCurrentGallery(gallery);
        }

        public void SetCurrentGallery(FaceSwapGalleryLocalEntity? gallery)
        {
            _currentGallery = gallery;
            // The event is raised on every call, even when the same gallery is set again.
            CurrentGalleryChanged?.Invoke(this, gallery);
        }

        /// <summary>
        /// The value returned by SortGalleriesOfEventAndGiveNewSortOrderId is used as the count for
        /// the default name. With no name given, a count of 0 gives "Default Gallery" and a count
        /// of 2 gives "Gallery 3". The gallery is inserted, its LocalId is checked, and then it is
        /// linked to the event. If linking fails, the inserted row is deleted so no gallery is left
        /// without an event.
        /// </summary>
        public async Task<RepositoryResponse<FaceSwapGalleryLocalEntity>> GenerateNewGalleryAsync(EntityDbInfo eventDBInfo, string? newName = null, string defaultId = "", bool isDefault = false)
        {
            var currentGalleryCounter = SortGalleriesOfEventAndGiveNewSortOrderId(eventDBInfo.LocalId);
            var defaultName = "Default Gallery";
            if (string.IsNullOrEmpty(newName))
            {
                if (currentGalleryCounter > 0)
                {
                    defaultName = $"Gallery {currentGalleryCounter + 1}";
                }
            }
            else
            {
                defaultName = newName;
            }
            var faceSwapGalleryLocalEntity = new FaceSwapGalleryLocalEntity()
            {
                Name = defaultName,
                GeneratedTime = DateTime.UtcNow,
                UpdatedTime = DateTime.UtcNow,
                IsDefault = isDefault,
                DefaultId = defaultId
            };

            var insertResponse = _galleryRepository.Insert(faceSwapGalleryLocalEntity);
            if (!insertResponse.Success)
            {
                _logger.LogError("Failed to create new FaceSwapGallery: {ErrorMessage}", insertResponse.Message);
                return insertResponse;
            }

            // The repository's returned entity replaces the local one, so the entity with its
            // assigned LocalId is the one that gets linked.
            faceSwapGalleryLocalEntity = insertResponse.ResponseObject;
            if (faceSwapGalleryLocalEntity == null || faceSwapGalleryLocalEntity.LocalId <= 0)
            {
                _logger.LogError("FaceSwapGallery Insert returned success but LocalId is invalid");
                return new RepositoryResponse<FaceSwapGalleryLocalEntity>(false) { Message = "Invalid LocalId after insert." };
            }

            var junctionResult = await AddToParentAsync(faceSwapGalleryLocalEntity, eventDBInfo);
            if (!junctionResult.Success)
            {
                _logger.LogError("Failed to add FaceSwapGallery to event: {ErrorMessage}", junctionResult.Message);
                _galleryRepository.Delete(faceSwapGalleryLocalEntity);

                // The dialog task is discarded, so the failure is returned without waiting for the
                // user to close the dialog.
                _ = _userDialogNotifier.ShowDialogMessageAsync(
                    type: UserDialogNotifierType.Error,
                    message: "An error occurred while creating the gallery. Please try again later.",
                    title: "Failed to create gallery",
                    primaryButtonText: "OK"
                    );

                return new RepositoryResponse<FaceSwapGalleryLocalEntity>(false) { Message = "Failed to add gallery to event." };
            }

            RequestUpdateCurrentGalleryPopup();
            RequestUpdateCurrentGalleryList();
            // On success the caller gets the insert response holding the new gallery, not the
            // junction result.
            return insertResponse;
        }

        /// <summary>
        /// The name is changed on the entity before the update. If the update fails, the in-memory
        /// entity keeps the new name and the notifications still fire. Only the returned response
        /// shows the failure.
        /// </summary>
        public async Task<RepositoryResponse<FaceSwapGalleryLocalEntity>> RenameGallery(FaceSwapGalleryLocalEntity gallery, string newName)
        {
            if (gallery == null)
            {
                _logger.LogError("FaceSwapGallery is null.");
                return new RepositoryResponse<FaceSwapGalleryLocalEntity>(false) { Message = "FaceSwapGallery is null." };
            }

            gallery.Rename(newName);
            var response = _galleryRepository.Update(gallery);
            if (!response.Success)
            {
                _logger.LogError("Failed to rename FaceSwapGallery: {ErrorMessage}", response.Message);
            }

            OnPropertyChanged(nameof(GalleriesOfCurrentEvent));
            GalleriesOfCurrentEventChanged?.Invoke(this, EventArgs.Empty);
            return response;
        }

        /// <summary>
        /// The file is imported into the image store first. If the import fails, the gallery is
        /// left untouched and an error dialog is shown.
        /// </summary>
        public async Task<RepositoryResponse<FaceSwapGalleryLocalEntity>> SetCoverImage(FaceSwapGalleryLocalEntity gallery, string filepath)
        {
            var result = _imageService.ImportFromLocalPath(filepath);
            if (!result.Success)
            {
                _ = _userDialogNotifier.ShowDialogMessageAsync(
                        type: UserDialogNotifierType.Error,
                        message: "Failed to import image. Please try again.",
                        title: "Error",
                        primaryButtonText: "OK"
                        );
                return new RepositoryResponse<FaceSwapGalleryLocalEntity>(false) { Message = "Failed to import image." };
            }

            return await SetCoverImage(gallery, result.Image!);
        }

        /// <summary>
        /// Both cover ids are copied from the image. The aspect ratio is copied only when width and
        /// height are both positive; a zero-sized image keeps the previous ratio. A gallery that
        /// already exists in the cloud is marked LocalChanged so it gets pushed again.
        /// </summary>
        public async Task<RepositoryResponse<FaceSwapGalleryLocalEntity>> SetCoverImage(FaceSwapGalleryLocalEntity gallery, ImageLocalEntity image)
        {
            gallery.CoverImageLocalId = image.LocalId;
            gallery.CoverImageCloudId = image.CloudId;
            if (image.Width > 0 && image.Height > 0)
            {
                gallery.AspectRatio = image.AspectRatio;
            }
            gallery.UpdatedTime = DateTime.UtcNow;
            gallery.UpdatedTime = DateTime.UtcNow;

            if (gallery.IsCloudObjectExist)
            {
                gallery.CurrentSyncStatus = SyncStatus.LocalChanged;
            }

            // An image with no cloud object gets a push handler. When the upload yields a cloud
            // id, the handler fills it into the gallery.
            if (!image.IsCloudObjectExist)
            {
                // Only ids are captured. The callback reloads the gallery and writes the cloud id
                // only if the cover is still this image, so an older upload cannot overwrite a
                // cover chosen later. It also avoids saving a stale copy of the gallery.
                var galleryLocalId = gallery.LocalId;
                var imageLocalId = image.LocalId;
                _pushMediaSync.AttachPushHandler(
                    media: image,
                    entityLocalId: galleryLocalId,
                    mediaType: GalriVio.UserDataLibrary.Core.Models.Dto.MediaType.Image,
                    onCloudIdReady: cloudId =>
                    {
                        var freshGallery = _galleryRepository.GetById(galleryLocalId);
                        if (freshGallery != null && freshGallery.CoverImageLocalId == imageLocalId)
                        {
                            freshGallery.CoverImageCloudId = cloudId;
                            _galleryRepository.Update(freshGallery);
                            RequestUpdateCurrentGalleryList();
                            RequestUpdateCurrentGalleryPopup();
                        }
                    });
            }
            else
            {
                gallery.CoverImageCloudId = image.CloudId;
            }

            // One update saves all the field changes made above. On failure a dialog is shown, but
            // the notifications below still fire.
            var response = _galleryRepository.Update(gallery);
            if (!response.Success)
            {
                _logger.LogError("Failed to set cover image for FaceSwapGallery: {ErrorMessage}", response.Message);
                _ = _userDialogNotifier.ShowDialogMessageAsync(
                        type: UserDialogNotifierType.Error,
                        message: "Failed to set cover image for gallery.",
                        title: "Error",
                        primaryButtonText: "OK"
                        );
            }

            // Force notification to ensure UI updates immediately
            OnPropertyChanged(nameof(GalleriesOfCurrentEvent));
            GalleriesOfCurrentEventChanged?.Invoke(this, EventArgs.Empty);

            return response;
        }

        /// <summary>
        /// The popup entry is removed on the UI thread before the database work, so it disappears
        /// at once. If the id is unknown, the overload does nothing, but the refresh requests still
        /// run.
        /// </summary>
        public async Task DeleteGallery(int localId)
        {
            var gallery = _galleryRepository.GetById(localId);
            await _uiDispatcher.InvokeAsync(() =>
            {
                var galleryPopupVM = GalleriesAll.FirstOrDefault(x => x.LocalId == localId);
                if (galleryPopupVM != null)
                {
                    GalleriesAll.Remove(galleryPopupVM);
                }
                OnPropertyChanged(nameof(GalleriesAll));
            });

            await DeleteGallery(gallery);
            RequestUpdateAllGalleries(localId);
            RequestUpdateCurrentGalleryList(localId);
            RequestUpdateCurrentGalleryPopup();
            RequestUpdateFavoriteGalleries(localId);
        }

        /// <summary>
        /// A null gallery is a no-op. The gallery is marked with a delete request first. Then its
        /// junctions are handled: those already in the cloud get a delete request, and local-only
        /// ones are removed outright. The same rule is then applied to the gallery itself.
        /// </summary>
        public async Task DeleteGallery(FaceSwapGalleryLocalEntity? gallery, [CallerMemberName] string caller = "")
        {
            if (gallery == null)
            {
                return;
            }

            _galleryRepository.DeleteRequest(gallery);

            // Handle TargetGalleryJunctions first
            var targetJunctions = _targetGalleryJunctionRepository!.GetListByGalleryLocalId(gallery.LocalId);
            foreach (var junction in targetJunctions)
            {
                if (junction.IsCloudObjectExist)
                {
                    _targetGalleryJunctionRepository!.DeleteRequest(junction);
                }
                else
                {
                    _targetGalleryJunctionRepository!.Delete(junction);
                }
            }

            // Delete event junctions
            foreach (var junction in _junctionRepository.GetListByEventLocalId(CurrentParent?.LocalId ?? 0))
            {
                // Only junctions of the current event are scanned, with id 0 when there is no
                // current parent. Links of this gallery to other events are not touched here.
                if (junction.GalleryLocalId == gallery.LocalId)
                {
                    if (junction.IsCloudObjectExist)
                    {
                        _junctionRepository.DeleteRequest(junction);
                    }
                    else
                    {
                        _junctionRepository.Delete(junction);
                    }
                }
            }

            // Handle the gallery itself
            if (!gallery.IsCloudObjectExist)
            {
                _galleryRepository.Delete(gallery);
            }
            else
            {
                _galleryRepository.DeleteRequest(gallery);
                // A synced gallery stays in the repository with its delete request until the cloud
                // call settles it.
                await DeleteGalleryCloudAsync(gallery);
            }

            RequestUpdateCurrentGalleryList();
            RequestUpdateAllGalleries();
        }

        /// <summary>
        /// Without a signed-in user id it returns at once, and the gallery keeps its delete
        /// request. A gallery with no cloud object is finalized locally and no request is sent.
        /// </summary>
        private async Task DeleteGalleryCloudAsync(FaceSwapGalleryLocalEntity gallery)
        {
            if (string.IsNullOrEmpty(_auth.UserId))
                return;

            if (!gallery.IsCloudObjectExist)
            {
                FinalizeLocalDelete(gallery);
                return;
            }

            var request = new UpdateGalleryRequest
            {
                FaceSwapGalleryUpdatedInfo = gallery.GetDtoModel()
            };

            // The gallery's DTO is posted to the delete endpoint, with 60 passed as the third
            // argument.
            var result = await _apiClientService.SendPostRequest<UpdateGalleryRequest, UpdateGalleryResponse>(
                "faceswap/deletegallery",
                request, 60);

            // Success and GalleryNotFound both count as deleted, because either way the cloud no
            // longer holds the gallery.
            if (result.Success || result.ResultCode == FaceSwapResultCode.GalleryNotFound)
            {
                FinalizeLocalDelete(gallery);
            }
            else if ((int)result.StatusCode >= 400 && (int)result.StatusCode < 500)
            {
                FinalizeLocalDelete(gallery);
            }
        }

        /// <summary>
        /// The record is updated, not removed. The cloud id is cleared, and the record is flagged
        /// Deleted with status CloudDeleted.
        /// </summary>
        private void FinalizeLocalDelete(FaceSwapGalleryLocalEntity gallery)
        {
            gallery.CloudId = null;
            gallery.Deleted = true;
            gallery.CurrentSyncStatus = SyncStatus.CloudDeleted;
            _galleryRepository.Update(gallery);
        }

        /// <summary>
        /// Negative ids are ignored, and an id of 0 goes on to the lookup. FavoritedTime is set
        /// only when the gallery becomes a favorite, so unfavoriting keeps the old timestamp.
        /// </summary>
        public void ToggleFavoriteGallery(int localId)
        {
            if (localId < 0)
            {
                return;
            }

            var gallery = _galleryRepository.GetById(localId);
            if (gallery == null)
            {
                return;
            }

            gallery.Favorite = !gallery.Favorite;
            if (gallery.Favorite)
            {
                gallery.FavoritedTime = DateTime.UtcNow;
            }
            _galleryRepository.Update(gallery);
            RequestUpdateFavoriteGalleries(localId);
            RequestUpdateAllGalleries(localId);
        }

        /// <summary>
        /// Returns early when the flag already matches. Then nothing is written, no refresh is
        /// requested, and FavoritedTime is not reset.
        /// </summary>
        public void SetFavoriteGallery(int localId, bool isFavorite)
        {
            if (localId < 0)
            {
                return;
            }

            var gallery = _galleryRepository.GetById(localId);
            if (gallery == null)
            {
                return;
            }

            if (gallery.Favorite == isFavorite)
            {
                return;
            }

            gallery.Favorite = isFavorite;
            if (gallery.Favorite)
            {
                gallery.FavoritedTime = DateTime.UtcNow;
            }
            _galleryRepository.Update(gallery);
            RequestUpdateFavoriteGalleries(localId);
            RequestUpdateAllGalleries(localId);
        }

        /// <summary>
        /// An unknown gallery gives a failure with no message. A missing current event gives a
        /// failure with a message.
        /// </summary>
        public async Task<RepositoryResponse<FaceSwapGalleryEventJunctionLocalEntity>> AddGalleryToCurrentEventByIdAsync(int galleryLocalId)
        {
            var gallery = _galleryRepository.GetById(galleryLocalId);
            if (gallery == null)
            {
                return new RepositoryResponse<FaceSwapGalleryEventJunctionLocalEntity>(false);
            }

            if (CurrentParent == null)
            {
                return new RepositoryResponse<FaceSwapGalleryEventJunctionLocalEntity>(false) { Message = "No current event." };
            }

            return await AddToParentAsync(gallery, CurrentParent);
        }

        /// <summary>
        /// Unlike adding, removal does not check for a current event; it passes parent id 0 to
        /// RemoveFromParentAsync.
        /// </summary>
        public async Task<RepositoryResponse<FaceSwapGalleryEventJunctionLocalEntity>> DeleteGalleryFromCurrentEventByIdAsync(int galleryLocalId)
        {
            var gallery = _galleryRepository.GetById(galleryLocalId);
            if (gallery == null)
            {
                return new RepositoryResponse<FaceSwapGalleryEventJunctionLocalEntity>(false);
            }

            return await RemoveFromParentAsync(gallery, CurrentParent?.LocalId ?? 0);
        }

        #endregion
    }
}
