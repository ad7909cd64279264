using GalriVio.Client.PaymentLibrary.Enums;

namespace GalriVio.Client.PaymentLibrary.Models;

/// <summary>
/// One card reader, or why it could not be read. Status is "online" or "offline".
/// </summary>
public class TerminalReaderResult
{
    public bool Success { get; set; }
    public string ReaderId { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string DeviceType { get; set; } = string.Empty;
    public TerminalReaderErrorCode ErrorCode { get; set; }
}
