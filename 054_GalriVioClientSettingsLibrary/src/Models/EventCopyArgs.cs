using GalriVio.Client.SettingsLibrary.Models.Entities;

namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// Raised by EventManagementService.EventCopied: the source event and the new copy.
/// </summary>
public record EventCopyArgs(EventLocalEntity FromEvent, EventLocalEntity ToEvent);
