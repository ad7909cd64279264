namespace GalriVio.Client.SessionManagementLibrary.Data.Models;

/// <summary>
/// Local id + downloaded flag + native aspect ratio for session media.
/// LocalId==0 signals "not found".
///
/// AspectRatio is the media's native width/height. Null when not known.
/// </summary>
public readonly struct SessionMediaRef
{
    public int LocalId { get; }
    public bool IsDownloaded { get; }
    public double? AspectRatio { get; }

    public SessionMediaRef(int localId, bool isDownloaded, double? aspectRatio = null)
    {
        LocalId = localId;
        IsDownloaded = isDownloaded;
        AspectRatio = aspectRatio;
    }

    /// <summary>
    /// Same field values as default(SessionMediaRef), so an uninitialised ref also reads as not
    /// found.
    /// </summary>
    public static SessionMediaRef NotFound => new(0, false);
}
