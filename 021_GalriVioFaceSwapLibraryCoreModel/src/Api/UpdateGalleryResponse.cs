/*
 * Response to a gallery update, reporting the server's resulting version and update time, the
 * updated gallery and any sync conflicts. Message falls back to the result code's display name.
 */
using System.Net;

using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;
using GalriVio.SyncLibrary.Core.Models.Api;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api;

public class UpdateGalleryResponse : FaceSwapResponse
{
  public UpdateGalleryResponse() { }

  public UpdateGalleryResponse(FaceSwapResultCode resultCode, bool success)
    : base(resultCode, success)
  {
    Message = resultCode.DisplayName();
  }

  public UpdateGalleryResponse(FaceSwapResultCode resultCode, bool success, HttpStatusCode statusCode,
    DateTime dtStart,
    string message = "")
    : base(success, resultCode, statusCode, dtStart, message)
  {
    if (string.IsNullOrEmpty(Message))
      Message = resultCode.DisplayName();
  }

  public long ServerVersion { get; set; }

  public DateTime ServerUpdatedAtUtc { get; set; }
  public FaceSwapGalleryDtoModel? FaceSwapGalleryUpdatedInfo { get; set; }
  /// <summary>
  /// Starts as an empty list, so callers can enumerate it without a null check unless it is
  /// reassigned.
  /// </summary>
  public List<SyncConflict> Conflicts { get; set; } = [];

  /// <summary>
  /// Gallery must not be null, because its UpdatedAtUtc and VersionNumber are copied into
  /// ServerUpdatedAtUtc and ServerVersion.
  /// </summary>
  public static UpdateGalleryResponse SuccessResponse(FaceSwapGalleryDtoModel Gallery, DateTime dtStart)
    => new(FaceSwapResultCode.Success, true, HttpStatusCode.OK, dtStart)
    {
      FaceSwapGalleryUpdatedInfo = Gallery,
      ServerUpdatedAtUtc = Gallery.UpdatedAtUtc,
      ServerVersion = Gallery.VersionNumber
    };
}
