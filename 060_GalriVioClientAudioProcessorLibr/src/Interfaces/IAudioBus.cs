/*
 * Defines how local audio entities are played. Each playback is then controlled through the Guid
 * that PlayAsync returns.
 */
using GalriVio.Client.AudioProcessorLibrary.Enums;
using GalriVio.Client.AudioProcessorLibrary.Models.Entities;

namespace GalriVio.Client.AudioProcessorLibrary.Interfaces;

public interface IAudioBus
{
    /// <summary>
    /// By default nothing loops, volume is 1, and the Effect channel is used.
    /// </summary>
    Task<Guid> PlayAsync
        (AudioLocalEntity audio, bool loop = false, float volume = 1f,
            AudioChannel channel = AudioChannel.Effect);

    void Stop(Guid id);
    void StopAll(AudioChannel? channel = null);
    bool IsPlaying(Guid id);
    void SetVolume(Guid id, float volume);
}
