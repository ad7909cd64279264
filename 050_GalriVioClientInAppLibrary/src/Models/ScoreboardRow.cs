namespace GalriVio.Client.InAppLibrary.Models
{
    /// <summary>
    /// Bir skor tablosu satırı.
    /// </summary>
    /// <param name="Name">Oyuncunun görüntü ismi.</param>
    /// <param name="Score">Oyuncunun skoru.</param>
    /// <param name="DurationMs">Oyun süresi (ms), yoksa null.</param>
    public sealed record ScoreboardRow(
        string Name,
        int Score,
        long? DurationMs);
}
