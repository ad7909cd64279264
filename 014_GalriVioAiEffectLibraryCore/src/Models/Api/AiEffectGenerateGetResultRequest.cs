/*
 * Request naming by cloud id the generation result to fetch.
 */
namespace GalriVio.AiEffectLibrary.Core.Models.Api;

public class AiEffectGenerateGetResultRequest
{
    public string? ResultEntityCloudId { get; set; }
}
