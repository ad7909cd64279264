/*
 * Carries one capture result: error state and message, approval, the resulting media's cloud id,
 * the originating request, its progress status, result code and the device that took it.
 */
using GalriVio.CaptureLibrary.Core.Models.Dto;

namespace GalriVio.CaptureLibrary.Core.Models.Dto;

public class CaptureResultDtoModel
{
    public string CloudId { get; set; } = null!;
    public bool IsError { get; set; }
    public string ErrorMessage { get; set; } = null!;
    public bool CaptureApproved { get; set; }
    public string ResultMediaCloudId { get; set; } = null!;
    public CaptureRequest Request { get; set; } = null!;
    public CaptureResultStatus ProcessStatus { get; set; }
    public CaptureResultCode ResultCode { get; set; }
    public CaptureDeviceInfo CapturedDeviceInfo { get; set; }
    public string Message { get; set; }
}
