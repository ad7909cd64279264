/*
 * Request naming one effect by cloud id, together with the server version the caller holds.
 */
namespace GalriVio.AiEffectLibrary.Core.Models.Api;

public class GetAiEffectRequest
{
    public string CloudId { get; set; } = null!;
    public long CurrentServerVersion { get; set; }
}
