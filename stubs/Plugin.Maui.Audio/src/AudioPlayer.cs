// Stands in for the platform audio player of Plugin.Maui.Audio. The stand-in has no audio output (and this
// machine no sound device), so Play() does not play: IsPlaying stays false, and the trace says the sound was not
// played. Volume and Loop keep what they are given; the stream is left untouched for its owner to dispose.
using System.Diagnostics;

namespace Plugin.Maui.Audio;

sealed class AudioPlayer : IAudioPlayer
{
    readonly Stream audioStream;
    double volume = 1;

    internal AudioPlayer(Stream audioStream)
    {
        this.audioStream = audioStream;
    }

    public bool IsPlaying => false;

    public double Volume
    {
        get => volume;
        set => volume = Math.Clamp(value, 0, 1);
    }

    public bool Loop { get; set; }

    public void Play()
    {
        var name = (audioStream as FileStream)?.Name ?? "stream";
        Trace.WriteLine($"[Plugin.Maui.Audio stand-in] no audio output device: {name} not played");
    }

    public void Stop()
    {
    }

    public void Dispose()
    {
    }
}
