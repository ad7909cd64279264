using GalriVio.Client.PaymentLibrary.Enums;

namespace GalriVio.Client.PaymentLibrary.Models;

/// <summary>
/// The card readers of an account; Readers is empty, not null, when there are none.
/// </summary>
public class TerminalReaderListResult
{
    public bool Success { get; set; }
    public List<TerminalReaderResult> Readers { get; set; } = new();
    public TerminalReaderErrorCode ErrorCode { get; set; }
}
