/*
 * Holds the reference-target name constant Event, whose value is "Event".
 */
namespace GalriVio.Client.SettingsLibrary.Services;

public static class SettingsReferenceTargets
{
    public const string Event = "Event";
}
