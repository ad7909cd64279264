// Stands in for ATL.ChannelsArrangements of the audio-tag library ATL (z440.atl.core): the
// channel layout of a track.
namespace ATL;

public static class ChannelsArrangements
{
    public class ChannelsArrangement
    {
        internal ChannelsArrangement(int nbChannels, string description)
        {
            NbChannels = nbChannels;
            Description = description;
        }

        public int NbChannels { get; }

        public string Description { get; }
    }

    public static readonly ChannelsArrangement UNKNOWN = new(0, "Unknown");
    public static readonly ChannelsArrangement MONO = new(1, "Mono (1/0)");
    public static readonly ChannelsArrangement STEREO = new(2, "Stereo (2/0)");

    /// <summary>Layout for a channel count; counts above two keep their number.</summary>
    public static ChannelsArrangement GuessFromChannelNumber(int channels) => channels switch
    {
        <= 0 => UNKNOWN,
        1 => MONO,
        2 => STEREO,
        _ => new ChannelsArrangement(channels, channels + " channels")
    };
}
