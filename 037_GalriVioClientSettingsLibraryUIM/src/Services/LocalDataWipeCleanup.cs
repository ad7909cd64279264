/*
 * Immutable result carrying folder counts, elapsed milliseconds and the first error message.
 */
namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Services
{
    public sealed record LocalDataWipeCleanup(int Folders, int FailedFolders, int ElapsedMs, string FirstError);
}
