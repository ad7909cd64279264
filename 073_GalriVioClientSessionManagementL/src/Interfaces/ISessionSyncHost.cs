using GalriVio.Client.SessionManagementLibrary.Data.Models;
using GalriVio.Client.SessionManagementLibrary.Data.Models.Entities;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.UserDataLibrary.Core.Models.Dto;

namespace GalriVio.Client.SessionManagementLibrary.Data.Interfaces;

/// <summary>
/// Host side of session syncing: event info, media pulls, media lookup and gallery refresh
/// requests.
/// </summary>
public interface ISessionSyncHost
{
    EntityDbInfo CurrentEventInfo { get; }

    /// <summary>Triggers a high/low priority pull for the given session, returning when done.</summary>
    Task RunPullMediasAsync(SessionResultEntity entity, bool highPriority = false);

    /// <summary>
    /// Resolves a media by cloud id.
    /// Returns a <see cref="SessionMediaRef.NotFound"/> when nothing matches.
    /// </summary>
    SessionMediaRef ResolveMedia(string cloudId, MediaType mediaType) => SessionMediaRef.NotFound;

    /// <summary>
    /// The default body does nothing, so implementers override it only when they react to a
    /// finished pull.
    /// </summary>
    void OnPullCompleted(int entityLocalId)
    {
    }

    void RequestUpdateGalleryList(int localId = -1);
}
