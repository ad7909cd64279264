/*
 * Carries the outcome of one badge scan. On success it holds the participant, raw JSON, mapped
 * rows and display name; on failure it holds an error code and an optional server message.
 */
using GalriVio.LeadCaptureBadgeLibrary.Core.Models;
using GalriVio.UserDataLibrary.Core.Models.SettingsEntry;

namespace GalriVio.Client.LeadCaptureBadgeLibrary.Models;

public sealed class LeadBadgeScanResult
{
    public bool Success { get; init; }

    public LeadBadgeScanError Error { get; init; }

    public Participant? Participant { get; init; }

    public string? RawJson { get; init; }

    public LeadCaptureDataEntry? Rows { get; init; }

    public string? DisplayName { get; init; }

    public string? ServerMessage { get; init; }

    /// <summary>
    /// Set when the object is built; TakePending compares it with PendingLifetime to drop stale
    /// results.
    /// </summary>
    public DateTime ScannedAtUtc { get; init; } = DateTime.UtcNow;
}
