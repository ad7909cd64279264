/*
 * Restores a default gallery through a cloud POST and, on success, requests a refresh of the
 * user's own galleries. It also finishes a gallery's staging sync. With no staging media the swap
 * runs at once. Otherwise each staged image is imported from the cloud by its id, and a pull
 * handler is attached that calls CheckGalleryMediasPulled for the gallery once that image has a
 * local path. A failed import marks the gallery SyncFailed, saves it and stops.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary;
using GalriVio.Client.UserDataLibrary.Repositories;
using GalriVio.Client.UserDataLibrary.Services;
using GalriVio.Client.ApiClientLibrary.Services;
using GalriVio.Client.LocalDatabaseLibrary.Models;
using Microsoft.Extensions.Logging;
using GalriVio.Client.FaceSwapLibrary.Models.Entities;
using GalriVio.Client.FaceSwapLibrary.Models.ViewModels;
using GalriVio.Client.FileManagementLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Models;
using GalriVio.Client.ImageProcessorLibrary.Models.Entities;
using GalriVio.Client.ImageProcessorLibrary.Repositories;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.MediaTransformersBaseLibrary.Models.Entities;
using GalriVio.Client.MediaTransformersBaseLibrary.Extensions;
using GalriVio.Client.MediaTransformersBaseLibrary.Services;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.FaceSwapLibrary.Core.Constants;
using GalriVio.FaceSwapLibrary.Core.Models.Api;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using GalriVio.UserDataLibrary.Core.Constants;
using GalriVio.UserDataLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.FaceSwapLibrary.Services;

public partial class FaceSwapGalleryService : JunctionBoundServiceBase<
  FaceSwapGalleryLocalEntity, FaceSwapGalleryEventJunctionLocalEntity>, INotifyPropertyChanged
{
  // repeats GetRequest in FaceSwapGalleryService.SwapAndEventJunctions.cs: public record GetRequest(EntityDbInfo DbInfo);

  #region Restore Default Gallery

  public async Task<int> RestoreDefaultGallery(string galleryCloudId)
  {
    var response = await _apiClientService.SendPostRequest<RestoreDefaultGalleryRequest, RestoreDefaultGalleryResponse>(
      "faceswap/restoredefaultgallery", new RestoreDefaultGalleryRequest { GalleryCloudId = galleryCloudId });

    // Junctions take priority, then Targets, then 0; with Junctions null and three Targets, count
    // is 3.
    var count = response.Junctions?.Count ?? response.Targets?.Count ?? 0;
    if (response.Success)
      RequestGetOwnGalleries();
    // -1 marks failure, so it stays distinct from a successful restore of zero items.
    return response.Success ? count : -1;
  }

  #endregion

  #region Staging sync

  internal async Task AtomicGallerySwapAsync(FaceSwapGalleryLocalEntity entity)
  {
    var stagingMedias = GetGalleryEntityStagingMedias(entity);
    // With nothing to pull there is nothing to wait for, so the swap happens right away.
    if (stagingMedias.Count == 0)
    {
      AtomicGallerySwap(entity.LocalId);
      return;
    }

    var skipTransform = entity.IsDefault || entity.StagingSettings?.IsDefault == true;

    foreach (var mediaInfo in stagingMedias)
    {
      // Only images are imported; other media types get no pull handler.
      if (mediaInfo.MediaType != MediaType.Image) continue;

      var importResult = await _imageService.ImportFromCloudByCloudIdAsync(
        mediaInfo.CloudId);

      if (!importResult.Success)
      {
        // Remaining media are not imported, but handlers already attached for earlier images stay
        // in place.
        entity.CurrentSyncStatus = SyncStatus.SyncFailed;
        _galleryRepository.Update(entity, skipChangeTracking: false);
        return;
      }

      var pullEntityLocalId = entity.LocalId;
      // The method returns once the handlers are attached and does not await the pulls.
      _pullMediaSync.AttachPullHandler(importResult.Image!, pullEntityLocalId, MediaType.Image,
        img => !string.IsNullOrEmpty(((ImageLocalEntity)img).LocalPath),
        () => CheckGalleryMediasPulled(pullEntityLocalId));
    }
  }

  #endregion
}
