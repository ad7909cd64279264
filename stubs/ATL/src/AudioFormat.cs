// Stands in for ATL.AudioFormat of the audio-tag library ATL (z440.atl.core): the detected
// audio format of a track.
namespace ATL;

public class AudioFormat
{
    internal AudioFormat(string name, string shortName, string? tagLibMimeType)
    {
        Name = name;
        ShortName = shortName;
        TagLibMimeType = tagLibMimeType;
    }

    public string Name { get; }

    public string ShortName { get; }

    /// <summary>The TagLibSharp mime type that reads this format; null when TagLibSharp has no reader for it.</summary>
    internal string? TagLibMimeType { get; }
}
