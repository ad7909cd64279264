using System.Net;

namespace GalriVio.Client.UserDataLibrary.Services;

/// <summary>
/// Outcome of one junction create, update or delete call, as a junction sync service reports
/// it to <see cref="BaseStandardJunctionCloudSyncService{TJunction, TDto}"/>.
/// </summary>
public class JunctionCrudResult<TDto>
{
    public bool Success { get; init; }

    /// <summary>The junction as the server returned it; null when the call failed.</summary>
    public TDto? Dto { get; init; }

    public HttpStatusCode StatusCode { get; init; }

    /// <summary>The server does not know one of the two linked entities.</summary>
    public bool RelatedEntityMissing { get; init; }
}
