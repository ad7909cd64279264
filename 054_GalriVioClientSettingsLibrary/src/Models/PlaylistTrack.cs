namespace GalriVio.Client.SettingsLibrary.Models;

/// <summary>
/// One audio track of the session playlist. LocalId is -1 when the audio is not on this device.
/// </summary>
public class PlaylistTrack
{
    public int LocalId { get; set; }
    public string CloudId { get; set; }
    public string Name { get; set; }
    public double DurationSeconds { get; set; }
}
