namespace GalriVio.Client.SettingsLibrary.Enums;

/// <summary>Device-local icon preference for event metric counters.</summary>
public enum EventMetricIcon
{
    /// <summary>Outline camera icon.</summary>
    Media = 0,

    /// <summary>Outline person icon.</summary>
    People = 1
}
