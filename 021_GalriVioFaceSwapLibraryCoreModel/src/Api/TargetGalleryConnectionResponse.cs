/*
 * Response returned when a target gallery connection is made; it carries the connected junction
 * DTO and a result code whose display name fills Message when no message is given.
 */
using System.Net;

using GalriVio.BaseClassLibrary.Core.Extensions;
using GalriVio.FaceSwapLibrary.Core.Enums;
using GalriVio.FaceSwapLibrary.Core.Models.Dto;

namespace GalriVio.FaceSwapLibrary.Core.Models.Api;

public class TargetGalleryConnectionResponse : FaceSwapResponse
{
  public TargetGalleryConnectionResponse() { }

  public TargetGalleryConnectionResponse(FaceSwapResultCode resultCode, bool success)
    : base(resultCode, success)
  {
    Message = resultCode.DisplayName();
  }

  public TargetGalleryConnectionResponse(FaceSwapResultCode resultCode, bool success, HttpStatusCode statusCode,
    DateTime dtStart,
    string message = "")
    : base(success, resultCode, statusCode, dtStart, message)
  {
    // The base constructor receives the message first, and Message is filled from the result
    // code's display name only if it is still null or empty afterwards.
    if (string.IsNullOrEmpty(Message))
      Message = resultCode.DisplayName();
  }

  public FaceSwapTargetGalleryJunctionDto? TargetGallery { get; set; }


  /// <summary>
  /// Passes an empty message, so Message takes the Success code's display name. The DTO may be
  /// null.
  /// </summary>
  public static TargetGalleryConnectionResponse SuccessResponse(
    FaceSwapTargetGalleryJunctionDto? faceSwapTargetGalleryJunctionDto, DateTime dtStart)
    => new(FaceSwapResultCode.Success, true, HttpStatusCode.OK, dtStart)
    {
      TargetGallery = faceSwapTargetGalleryJunctionDto
    };
}
