/*
 * Wraps the single capture result sent in a result sync call.
 */
using GalriVio.CaptureLibrary.Core.Models.Dto;

namespace GalriVio.CaptureLibrary.Core.Models.Api;

public class CaptureResultSyncRequest
{
    public CaptureResultDtoModel Capture { get; set; } = null!;
}
