namespace GalriVio.UserDataLibrary.Core.Models.Audio;

/// <summary>
/// Technical + tag metadata for an uploaded audio file. Sync may populate it locally via
/// <c>TagLib#</c> (process-only); the server keeps the client's values verbatim and
/// fills missing fields (e.g. <see cref="BitrateKbps"/>) when reading the file itself.
/// </summary>
public class AudioInfo
{
    public string? Title { get; set; }
    public string? Artist { get; set; }
    public string? Album { get; set; }
    public TimeSpan Duration { get; set; }
    /// <summary>
    /// An unset value stays 0. The server fills missing fields like this one when it reads the file
    /// itself.
    /// </summary>
    public int BitrateKbps { get; set; }
    public int SampleRateHz { get; set; }
    public int Channels { get; set; }
}
