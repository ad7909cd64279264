/*
 * Maps a possibly null list of session result media entities to their DTO counterparts.
 */
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;

namespace GalriVio.Client.SessionManagementLibrary.Data.Extensions;

public static class SessionResultMediaInfoExtensions
{
    public static List<SessionResultMediaInfoDtoModel> ToDtoModel(this List<SessionResultMediaInfo>? source)
    {
        // A null source gives an empty list rather than null, so callers can iterate the result
        // without checking.
        if (source == null) return [];
        return source.Select(x => x.ToDtoModel()).ToList();
    }
}
