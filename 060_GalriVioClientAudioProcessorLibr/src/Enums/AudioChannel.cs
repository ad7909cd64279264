/*
 * Names the two playback channels; IAudioBus.PlayAsync defaults to Effect.
 */
namespace GalriVio.Client.AudioProcessorLibrary.Enums;

public enum AudioChannel
{
    Effect,
    Music
}
