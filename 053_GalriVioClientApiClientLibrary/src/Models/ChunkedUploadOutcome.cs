using GalriVio.BaseClassLibrary.Core.Responses;

namespace GalriVio.Client.ApiClientLibrary.Models;

/// <summary>
/// Outcome of a chunked upload run — shared by <c>ChunkedUploader</c> and every
/// generated chunked-upload call so callers get one total type
/// (completed flag, sent count, failed index, last response).
/// </summary>
/// <typeparam name="TResponse">The endpoint response type.</typeparam>
public sealed class ChunkedUploadOutcome<TResponse> where TResponse : ApiResponse
{
    /// <summary>Why the run stopped (<see cref="FailureKind.None"/> when every pending chunk was confirmed).</summary>
    public required FailureKind FailureKind { get; init; }

    /// <summary>
    /// True also when nothing was pending, since an empty plan returns None.
    /// </summary>
    public bool Completed => FailureKind == FailureKind.None;

    /// <summary>
    /// Counts chunks confirmed in this run only. Chunks from earlier runs are excluded.
    /// </summary>
    public int SentChunks { get; init; }

    /// <summary>Index of the chunk that aborted the run; null when completed.</summary>
    public int? FailedChunkIndex { get; init; }

    /// <summary>Response of the last processed chunk — success response when completed.</summary>
    public TResponse? LastResponse { get; init; }
}
