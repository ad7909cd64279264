/*
 * Carries one audio file's data as plain settable properties with no logic: identifiers and
 * addresses, facts about the local file, a view count, and descriptive and format metadata. Any
 * reference field may be null.
 */
namespace GalriVio.UserDataLibrary.Core.Models.Dto;

/// <summary>
/// An audio file as the server stores it.
/// </summary>
public class AudioDtoModel
{
    public string? CloudId { get; set; }
    public string? LocalSha256Hash { get; set; }
    public long LocalFileSizeBytes { get; set; }
    public string? OriginalFileName { get; set; }
    public string? StreamUrl { get; set; }
    public string? FileExtension { get; set; }
    public int ViewCount { get; set; }

    public string? Title { get; set; }
    public string? Artist { get; set; }
    public string? Album { get; set; }
    public TimeSpan Duration { get; set; }
    public int BitrateKbps { get; set; }
    public int SampleRateHz { get; set; }
    public int Channels { get; set; }
}
