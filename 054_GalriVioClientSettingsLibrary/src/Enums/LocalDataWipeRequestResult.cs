namespace GalriVio.Client.SettingsLibrary.Enums;

/// <summary>
/// NotMarked is 0, so an uninitialised result reads as no pending wipe.
/// </summary>
public enum LocalDataWipeRequestResult
{
    /// <summary>No wipe flag is pending.</summary>
    NotMarked = 0,

    /// <summary>Flag saved but the running platform cannot wipe data right now. Considered apply on next restart.</summary>
    MarkedNoRestart = 1,

    /// <summary>Flag saved and the app has been asked to restart. Wipe applies on next launch.</summary>
    Restarting = 2,

    /// <summary>A wipe was already requested and waits for the next launch; nothing new was done.</summary>
    AlreadyPending = 3
}
