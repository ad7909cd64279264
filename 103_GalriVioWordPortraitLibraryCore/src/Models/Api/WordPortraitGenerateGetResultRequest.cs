/*
 * Asks for a word-portrait result by its result entity's cloud id.
 */
namespace GalriVio.WordPortraitLibrary.Core.Models.Api;

public class WordPortraitGenerateGetResultRequest
{
    public string? ResultEntityCloudId { get; set; }
}
