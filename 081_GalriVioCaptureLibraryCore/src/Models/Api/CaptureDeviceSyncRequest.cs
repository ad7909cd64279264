/*
 * Wraps the single capture device sent in a device sync call.
 */
using GalriVio.CaptureLibrary.Core.Models.Dto;

namespace GalriVio.CaptureLibrary.Core.Models.Api;

public class CaptureDeviceSyncRequest
{
    public CaptureDeviceDtoModel Device { get; set; } = null!;
}
