/*
 * Enums for job progress and result codes; the zero values are Queued and Unknown.
 */
namespace GalriVio.PrintLibrary.Core.Models.Dto;

public enum PrintJobStatus
{
    Queued,
    Printing,
    Success,
    Failed,
    Canceled
}

public enum PrintResultCode
{
    Unknown,
    Success,
    InvalidRequest,
    ServiceUnavailable,
    InternalError,
    SessionNotFound,
    MediaEntityNotFound,
    UnsupportedMediaType,
    Unauthorized,
    PrintResultNotFound,
    NoPrinterSelected,
    PrinterIsOffline
}
