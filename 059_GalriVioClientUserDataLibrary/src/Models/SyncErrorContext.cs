using System.Net;

namespace GalriVio.Client.UserDataLibrary.Models;

/// <summary>
/// Bir senkronizasyon hatasının ait olduğu entity ve işlemin özeti.
/// </summary>
public record SyncErrorContext
{
    /// <summary>Entity tipinin adı.</summary>
    public string EntityTypeName { get; init; } = string.Empty;
    public int LocalId { get; init; }
    public string? CloudId { get; init; }
    public string Operation { get; init; } = string.Empty;
    /// <summary>
    /// Only 409 drives IsConflict and only 503 drives IsOffline; a null status counts as neither.
    /// </summary>
    public HttpStatusCode? StatusCode { get; init; }
    /// <summary>Sunucunun <c>SyncResultCode</c> adı (ör. Ok/RevisionConflict/ReferencesPending).</summary>
    public string? ResultCodeName { get; init; }
    /// <summary>
    /// IsOffline reads this text, which must match the offline message exactly or end in a
    /// "(host:port)" suffix.
    /// </summary>
    public string? ServerMessage { get; init; }
    public string? ExceptionMessage { get; init; }
    /// <summary>
    /// Defaults to the moment the record is created unless set.
    /// </summary>
    public System.DateTime AtUtc { get; init; } = System.DateTime.UtcNow;

    /// <summary>Sunucu yüklemeyi bekleyen referanslar nedeniyle erteledi.</summary>
    public bool IsDeferred => string.Equals(ResultCodeName, CloudSyncResultCodes.ReferencesPending, System.StringComparison.Ordinal);
    /// <summary>Sunucu çakışma (409) bildirdi.</summary>
    public bool IsConflict => StatusCode == System.Net.HttpStatusCode.Conflict;
    /// <summary>Hiç sunucuya ulaşılamadı.</summary>
    public bool IsOffline => NetworkFailure.IsUnreachable(StatusCode, ServerMessage);
}
