using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.FileManagementLibrary.Models;

/// <summary>
/// Points at a stored media record: its cloud id, local id and whether it is an image or a video.
/// </summary>
public sealed record MediaDbInfo(string CloudId, int LocalId, MediaType MediaType);
