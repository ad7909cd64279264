namespace GalriVio.Client.UserDataLibrary.Services;

/// <summary>
/// Only JustResolved reports a fill made by this call; the other results leave the cloud id
/// unchanged.
/// </summary>
public enum JunctionSideResult
{
    /// <summary>Bulut kimliği zaten doluydu.</summary>
    AlreadyResolved,
    /// <summary>Dolduruldu.</summary>
    JustResolved,
    /// <summary>İlişkili entity yok.</summary>
    RelatedEntityMissing,
    /// <summary>Karşı taraf henüz kimlik almadı.</summary>
    NotYetAvailable,
    /// <summary>Bulut kimliği mevcut (zaten dolu ya da bu çağrıda dolduruldu).</summary>
    Resolved,
}
