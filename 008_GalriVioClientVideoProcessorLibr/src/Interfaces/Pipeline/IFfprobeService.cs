using GalriVio.Client.VideoProcessorLibrary.Models.Pipeline;

namespace GalriVio.Client.VideoProcessorLibrary.Interfaces.Pipeline;

/// <summary>
/// ffprobe ile medya bilgisi okur.
/// </summary>
public interface IFfprobeService
{
    /// <summary>Verilen yoldaki medyanın bilgilerini döndürür.</summary>
    InputMediaInfo Probe(string path);

    /// <summary>Verilen yol için saklanan bilgiyi geçersiz kılar.</summary>
    void Invalidate(string path);
}
