/*
 * Request naming one media item by its cloud id.
 */
namespace GalriVio.UserDataLibrary.Core.Models.Api.Media;

public class PullMediaRequest
{
    public string CloudId { get; set; }
}
