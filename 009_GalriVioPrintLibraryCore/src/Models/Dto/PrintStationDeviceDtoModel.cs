/*
 * Pairs a device with one of its printers.
 */
using GalriVio.AuthLibrary.Core.Models.Dto;
using Newtonsoft.Json;

namespace GalriVio.PrintLibrary.Core.Models.Dto;

public class PrintStationDeviceDtoModel
{
    public DeviceDtoModel? DeviceInfo { get; set; }
    public string? PrinterName { get; set; }
    /// <summary>
    /// Concatenation never returns null; with no device it is just PrinterName, or empty.
    /// </summary>
    public string? Id => DeviceInfo?.DeviceUniqueIdentifier + PrinterName;
}
