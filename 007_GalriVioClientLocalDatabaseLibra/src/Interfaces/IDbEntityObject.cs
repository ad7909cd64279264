namespace GalriVio.Client.LocalDatabaseLibrary.Interfaces;

using SQLite;

/// <summary>
/// Common fields of a stored record. Deleted rows keep their data and are only flagged.
/// </summary>
public interface IDbEntityObject
{
    /// <summary>
    /// Local primary key, auto-incremented by SQLite.
    /// </summary>
    [PrimaryKey]
    [AutoIncrement]
    int LocalId { get; set; }

    /// <summary>
    /// UTC DateTime indicating the time this data entry was generated locally, or downloaded from the cloud
    /// before this entry was ever saved locally.
    /// </summary>
    DateTime GeneratedTime { get; set; }

    /// <summary>
    /// UTC DateTime indicating the most recent update time of this data entry
    /// </summary>
    DateTime UpdatedTime { get; set; }

    // Soft-delete flag.
    bool Deleted { get; set; }
}
