namespace GalriVio.Client.UserDataLibrary.Interfaces;

/// <summary>
/// Sunucuda silinen bir varlığı kullanıcıya duyurur.
/// </summary>
public interface IDeletedAssetAnnouncer
{
    /// <summary>
    /// Also tells the implementer whether the deleted asset belongs to the current event.
    /// </summary>
    void AnnounceServerDeleted(string assetTypeKey, string displayName, bool linkedToCurrentEvent);
}
