/*
 * Asks for one AI video by CloudId along with CurrentServerVersion.
 */
namespace GalriVio.VideoToAiVideoLibrary.Core.Models.Api;

public class GetVideoToAiVideoRequest
{
    public string CloudId { get; set; } = null!;
    public long CurrentServerVersion { get; set; }
}
