namespace GalriVio.Client.NotificationLibrary.Models;

/// <summary>
/// In-memory display model for notifications.
/// </summary>
/// <param name="ServerId">Server-assigned UUID. Empty for purely local notifications.</param>
/// <param name="ActionType">Implicit action system field (populated from server payload allowlist).</param>
/// <param name="PinnedUntilUtc">Ephemeral field.</param>
/// <param name="Priority">Ephemeral field.</param>
public sealed record NotificationDescriptor(
    int LocalId,
    string ServerId,
    string Kind,
    string Severity,
    string Title,
    string Body,
    string IconKey,
    string DeepLinkUri,
    DateTime IssuedAtUtc,
    DateTime? ReadAtUtc,
    DateTime? DismissedAtUtc,
    string MetadataJson,
    string ActionType = "None",
    string? ActionUrl = null,
    string? ActionRoute = null,
    DateTime? PinnedUntilUtc = null,
    string Priority = "Normal")
{
    // Computed state flags — not persisted
    public bool IsUnread => ReadAtUtc is null && DismissedAtUtc is null;
    /// <summary>
    /// Checked against the current clock on every read, so a pin lapses on its own once the time
    /// passes, with no change to the record; a null value never pins.
    /// </summary>
    public bool IsPinned => PinnedUntilUtc.HasValue && PinnedUntilUtc.Value > DateTime.UtcNow;
    /// <summary>
    /// Case-insensitive match, so "high" also counts; any other value, including empty, means
    /// normal priority.
    /// </summary>
    public bool IsHighPriority => string.Equals(Priority, "High", StringComparison.OrdinalIgnoreCase);
}
