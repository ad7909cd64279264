/*
 * Request to update a gallery, carrying its new info, the server version the client expects, and
 * sync changes.
 */
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using GalriVio.SyncLibrary.Core.Models.Api;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api;

public class UpdateGalleryRequest
{
  

  public FaceSwapGalleryDtoModel? FaceSwapGalleryUpdatedInfo { get; set; }
  public long ExpectedServerVersion { get; set; }
  public SyncChangeSet Changes { get; set; }
}
