using GalriVio.Client.SettingsLibrary.Enums;

namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// Value of the "SessionPlaylist" setting (stored as JSON): play mode and the tracks.
/// </summary>
public class SessionPlaylistSettings
{
    public PlaylistMode Mode { get; set; }

    public List<PlaylistTrack> Tracks { get; set; } = new();
}
