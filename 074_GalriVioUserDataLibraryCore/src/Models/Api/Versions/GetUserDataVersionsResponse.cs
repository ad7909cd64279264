using System.Collections.Generic;
using System.Net;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.UserDataLibrary.Core.Models.Api.Versions;

/// <summary>
/// Server's GetUserDataVersions response — carries only the small project settings + the event
/// per-type list-state signal. Media is NOT listed here; clients discover media existence via CheckChanges.
/// </summary>
public class GetUserDataVersionsResponse : UserDataResponse
{
    /// <summary>
    /// Starts empty rather than null. Media is never listed, so a missing media key must not be
    /// read as deleted media.
    /// </summary>
    public Dictionary<string, CollectionVersionSignal> Collections { get; set; } =
        new Dictionary<string, CollectionVersionSignal>();

    public GetUserDataVersionsResponse()
    {
    }

    public GetUserDataVersionsResponse(bool success, HttpStatusCode statusCode, DateTime dtStart, string message = "")
        : base(success, statusCode, dtStart, message)
    {
    }
}
