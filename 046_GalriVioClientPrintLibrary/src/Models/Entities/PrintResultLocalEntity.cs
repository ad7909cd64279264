using GalriVio.AuthLibrary.Core.Models.Dto;
using GalriVio.Client.UserDataLibrary.Models;
using GalriVio.PrintLibrary.Core.Models;
using GalriVio.PrintLibrary.Core.Models.Dto;

namespace GalriVio.Client.PrintLibrary.Models.Entities;

/// <summary>
/// One print job on this device: the request, the session and event it belongs to, where it ran
/// and how it ended. Synced with the cloud as a PrintResultDtoModel.
/// </summary>
public class PrintResultLocalEntity : CloudSyncableObject
{
    /// <summary>
    /// -1 when the job has no local event or session (remote jobs and test prints).
    /// </summary>
    public int EventLocalId { get; set; } = -1;
    public string? EventCloudId { get; set; }
    public int SessionLocalId { get; set; } = -1;
    public string? SessionResultCloudId { get; set; }

    /// <summary>
    /// Local id of the image that is printed; -1 until the image is on this device.
    /// </summary>
    public int RelatedImageLocalId { get; set; } = -1;

    public PrintRequest Request { get; set; } = new();

    public PrintJobStatus JobStatus { get; set; }
    public PrintResultCode ResultCode { get; set; }
    public string? ErrorMessage { get; set; }

    public string? ExecutedDeviceUniqueIdentifier { get; set; }
    public string? ExecutedPrinterName { get; set; }

    /// <summary>Set on every status change.</summary>
    public DateTime? PrintTime { get; set; }

    /// <summary>
    /// The printer the job is pinned to; null lets the service pick one.
    /// </summary>
    public string? TargetPrinterId { get; set; }

    /// <summary>
    /// When a lone two-up strip started waiting for a partner, and when the operator was last
    /// warned about it.
    /// </summary>
    public DateTime? PairWaitStartedUtc { get; set; }
    public DateTime? LastPairWarningUtc { get; set; }

    public PrintResultDtoModel GetDtoModel()
    {
        return new PrintResultDtoModel
        {
            CloudId = CloudId,
            JobStatus = JobStatus,
            ResultCode = ResultCode,
            Message = ErrorMessage,
            SessionResultCloudId = SessionResultCloudId,
            EventCloudId = EventCloudId,
            ExecutedDevice = string.IsNullOrEmpty(ExecutedDeviceUniqueIdentifier)
                ? null
                : new DeviceDtoModel { DeviceUniqueIdentifier = ExecutedDeviceUniqueIdentifier },
            ExecutedPrinterName = ExecutedPrinterName,
            Request = Request
        };
    }

    /// <summary>
    /// Takes the values the cloud returned. A null request, device or printer name from the cloud
    /// keeps the local one.
    /// </summary>
    public void SetParameters(PrintResultDtoModel dto)
    {
        JobStatus = dto.JobStatus;
        ResultCode = dto.ResultCode;
        ErrorMessage = dto.Message;
        SessionResultCloudId = dto.SessionResultCloudId ?? SessionResultCloudId;
        EventCloudId = dto.EventCloudId ?? EventCloudId;
        ExecutedDeviceUniqueIdentifier = dto.ExecutedDevice?.DeviceUniqueIdentifier ?? ExecutedDeviceUniqueIdentifier;
        ExecutedPrinterName = dto.ExecutedPrinterName ?? ExecutedPrinterName;
        if (dto.Request is not null)
            Request = dto.Request;
    }
}
