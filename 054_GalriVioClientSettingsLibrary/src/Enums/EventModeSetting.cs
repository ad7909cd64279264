/*
 * Two-state event mode: Online is 0 and Offline is 1.
 */
namespace GalriVio.Client.SettingsLibrary.Enums;

public enum EventModeSetting
{
    Online,

    Offline
}
