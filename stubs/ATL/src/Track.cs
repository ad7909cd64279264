// Stands in for ATL.Track of the audio-tag library ATL (z440.atl.core): reads a track's
// format, audio properties and tags from a stream, handing the reading on to TagLibSharp.
namespace ATL;

public class Track
{
    /// <summary>
    /// Reads the track from the stream. As in ATL, an empty mime type means the format is
    /// detected from the stream's bytes; an unreadable or unknown stream gives an empty track
    /// (zero duration, empty texts, unknown format) rather than an exception. The stream is
    /// left open for the caller.
    /// </summary>
    public Track(Stream stream, string mimeType = "")
    {
        var format = FormatDetector.Detect(stream, mimeType);
        AudioFormat = format;
        ChannelsArrangement = ChannelsArrangements.UNKNOWN;

        if (format.TagLibMimeType is null)
            return;

        try
        {
            stream.Position = 0;
            using var file = TagLib.File.Create(new StreamFileAbstraction(stream), format.TagLibMimeType, TagLib.ReadStyle.Average);

            var properties = file.Properties;
            if (properties != null)
            {
                DurationMs = properties.Duration.TotalMilliseconds;
                Bitrate = properties.AudioBitrate;
                SampleRate = properties.AudioSampleRate;
                ChannelsArrangement = ChannelsArrangements.GuessFromChannelNumber(properties.AudioChannels);
            }

            var tag = file.Tag;
            if (tag != null)
            {
                Title = tag.Title ?? "";
                Artist = tag.JoinedPerformers ?? "";
                Album = tag.Album ?? "";
                if (tag.Year > 0 && tag.Year <= 9999)
                    Date = new DateTime((int)tag.Year, 1, 1);
            }
        }
        catch (Exception)
        {
            // ATL reports a stream it cannot parse through empty values, not by throwing.
        }
    }

    public string Title { get; set; } = "";

    public string Artist { get; set; } = "";

    public string Album { get; set; } = "";

    /// <summary>Recording date; null when the tags hold none.</summary>
    public DateTime? Date { get; set; }

    /// <summary>Duration in milliseconds.</summary>
    public double DurationMs { get; private set; }

    /// <summary>Duration in whole seconds (rounded down).</summary>
    public int Duration => (int)Math.Floor(DurationMs / 1000.0);

    /// <summary>Bitrate in kbit/s.</summary>
    public int Bitrate { get; private set; }

    /// <summary>Sample rate in Hz.</summary>
    public double SampleRate { get; private set; }

    public ChannelsArrangements.ChannelsArrangement ChannelsArrangement { get; private set; }

    public AudioFormat AudioFormat { get; }
}
