namespace GalriVio.Client.PaymentLibrary.Enums;

/// <summary>
/// Why a card reader lookup failed; None when it succeeded.
/// </summary>
public enum TerminalReaderErrorCode
{
    None,
    InvalidReaderId,
    NotFound,
    Forbidden
}
