// Stands in for Plugin.Maui.Audio.IAudioManager: creates audio players.
namespace Plugin.Maui.Audio;

public interface IAudioManager
{
    /// <summary>A player for the audio in audioStream; the caller keeps the stream open while the player lives.</summary>
    IAudioPlayer CreatePlayer(Stream audioStream);
}
