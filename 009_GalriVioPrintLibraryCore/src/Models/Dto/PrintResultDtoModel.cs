/*
 * State of one print job: status, result code, message, related cloud ids, the executing device
 * and printer, and the request that started it.
 */
using GalriVio.AuthLibrary.Core.Models.Dto;
using Newtonsoft.Json;

namespace GalriVio.PrintLibrary.Core.Models.Dto;

public class PrintResultDtoModel
{
    #region DTO Properties
    public string? CloudId { get; set; }
    #endregion

    public PrintJobStatus JobStatus { get; set; }
    public PrintResultCode ResultCode { get; set; }
    public string? Message { get; set; }
    public string? SessionResultCloudId { get; set; }
    public string? EventCloudId { get; set; }
    public DeviceDtoModel? ExecutedDevice { get; set; }
    public string? ExecutedPrinterName { get; set; }
    /// <summary>
    /// Keeps the full request, including margins, sizes and flags, alongside the job's outcome.
    /// </summary>
    public PrintRequest? Request { get; set; }
}
