/*
 * Playlist order choice: Sequential (0, the default) or Shuffle (1).
 */
namespace GalriVio.Client.SettingsLibrary.Enums;

public enum PlaylistMode
{
    Sequential,
    Shuffle
}
