using System.Text.Json.Serialization;
using GalriVio.Client.UserDataLibrary.Interfaces;

namespace GalriVio.Client.UserDataLibrary.Models;

public partial class CloudSyncableObject
{
    /// <summary>
    /// The owner of an entity that has one (IOwnedSyncableEntity), null for the others. Lets code
    /// typed on CloudSyncableObject, such as CloudSyncableRepository, read the owner that
    /// CloudSyncableVersionControlObject stores. Not stored: it is read from the owned entity.
    /// </summary>
    [JsonIgnore]
    public string? OwnerUserId => (this as IOwnedSyncableEntity)?.OwnerUserId;
}
