// Stands in for Plugin.Maui.Audio.IAudioPlayer: plays one sound.
namespace Plugin.Maui.Audio;

public interface IAudioPlayer : IDisposable
{
    bool IsPlaying { get; }

    /// <summary>0 (silent) to 1 (full).</summary>
    double Volume { get; set; }

    bool Loop { get; set; }

    void Play();

    void Stop();
}
