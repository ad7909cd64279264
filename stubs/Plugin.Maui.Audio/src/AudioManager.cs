// Stands in for Plugin.Maui.Audio.AudioManager: the shared audio manager (AudioManager.Current).
namespace Plugin.Maui.Audio;

public class AudioManager : IAudioManager
{
    static IAudioManager? currentImplementation;

    public static IAudioManager Current => currentImplementation ??= new AudioManager();

    public IAudioPlayer CreatePlayer(Stream audioStream)
    {
        ArgumentNullException.ThrowIfNull(audioStream);
        return new AudioPlayer(audioStream);
    }
}
