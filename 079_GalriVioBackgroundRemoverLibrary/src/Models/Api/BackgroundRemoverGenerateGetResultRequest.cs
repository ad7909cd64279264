/*
 * Request body that names a result entity by its cloud id; the id may be null.
 */
namespace GalriVio.BackgroundRemoverLibrary.Core.Models.Api;

public class BackgroundRemoverGenerateGetResultRequest
{
    public string? ResultEntityCloudId { get; set; }

}
