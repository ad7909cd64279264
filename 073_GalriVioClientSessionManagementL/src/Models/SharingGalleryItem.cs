/*
 * Value-compared record holding a local media id, its media type and an order id.
 */
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.SessionManagementLibrary.Data.Models;

public sealed record SharingGalleryItem(
    int MediaLocalId,
    MediaType MediaType,
    int OrderId);
