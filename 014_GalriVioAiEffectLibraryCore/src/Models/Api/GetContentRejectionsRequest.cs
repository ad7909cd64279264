/*
 * Request for content-rejection data over a window of days, seven unless set otherwise.
 */
namespace GalriVio.AiEffectLibrary.Core.Models.Api;

public class GetContentRejectionsRequest
{
    public int Days { get; set; } = 7;
}
