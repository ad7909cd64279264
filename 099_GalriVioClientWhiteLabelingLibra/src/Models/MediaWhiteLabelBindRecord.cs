/*
 * Links one local white-label entry to one local media item by type.
 */
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.WhiteLabelingLibrary.Models;

public record MediaWhiteLabelBindRecord(int WhiteLabelLocalId, MediaType Type, int MediaLocalId);
