/*
 * Describes a resolved sync conflict for event handlers: the entity, local and server times and
 * versions, which side won, and the discarded local state.
 */
namespace GalriVio.Client.UserDataLibrary.Models;

/// <summary>
/// Çözülen bir senkronizasyon çakışmasının özeti.</summary>
public sealed class SyncConflictResolvedEventArgs : System.EventArgs
{
    /// <summary>
    /// This class only declares the limit and marker; it does not shorten
    /// DiscardedLocalSnapshotJson itself.
    /// </summary>
    public const int SnapshotMaxChars = 4000;
    public const string SnapshotTruncationMarker = "...[kirpildi]";

    public string EntityType { get; init; } = string.Empty;
    public int LocalId { get; init; }
    public string? CloudId { get; init; }
    public System.DateTime LocalModifiedAtUtc { get; init; }
    public System.DateTime ServerUpdatedAtUtc { get; init; }
    public long LocalExpectedVersion { get; init; }
    public long ServerVersion { get; init; }
    /// <summary>true = sunucu tarafı kazandı.</summary>
    public bool ServerWon { get; init; }
    /// <summary>Verilmeyen yerel durumun serileştirilmiş özeti.</summary>
    public string? DiscardedLocalSnapshotJson { get; init; }
    /// <summary>Verilmeyen yerel durumun içerik hash'i.</summary>
    public string? DiscardedLocalContentHash { get; init; }
    /// <summary>
    /// Positive when the local edit is later. Local 10:05 UTC against server 10:00 UTC gives +5
    /// minutes. Unspecified-kind times are treated as local time by ToUniversalTime.
    /// </summary>
    public System.TimeSpan Delta => LocalModifiedAtUtc.ToUniversalTime() - ServerUpdatedAtUtc.ToUniversalTime();
}
