// Stands in for the camera vendors' SDK wrappers' record of one MTP file transfer (BaseMTPCamera.LastTransfer):
// its size, attempts and the first failure seen.
namespace EOSControl;

public sealed class MtpTransferInfo
{
    public long ExpectedBytes { get; init; }

    public int Attempts { get; init; }

    public int IncompleteAttempts { get; init; }

    public uint FirstFailureCode { get; init; }

    public long FirstFailureBytesRead { get; init; }

    public int FirstFailureChunk { get; init; }

    public int ChunkSize { get; init; }

    public uint FirstFailureEndHResult { get; init; }

    public int FirstFailureBusyRetries { get; init; }

    public int ComErrors { get; init; }

    public int LastComHResult { get; init; }
}
