using GalriVio.BaseClassLibrary.Core.Interfaces;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.Client.ApiClientLibrary.Models;

namespace GalriVio.Client.ApiClientLibrary.Services;

/// <summary>
/// Resumable, order-independent chunk upload shared by every chunked-upload endpoint. It knows
/// nothing about which endpoint or which response type the per-chunk call returns: the generated
/// typed call is injected as <see cref="SendChunk{TResponse}"/>.
/// Each pending chunk is read at its planned offset and sent. A chunk is retried up to
/// <see cref="MaxAttemptsPerChunk"/> times with an increasing delay, but only for failure kinds
/// accepted by <see cref="IsRetryable"/>; any other failure, or a rejected response, aborts the run.
/// </summary>
internal static class ChunkedUploader
{
    /// <summary>The generated per-chunk call: the request, progress (0..1 of THIS chunk) and a cancellation token.</summary>
    internal delegate Task<ApiCallOutcome<TResponse>> SendChunk<TResponse>(IFileSyncRequest request, IProgress<double> progress, CancellationToken cancellationToken)
        where TResponse : ApiResponse, new();

    /// <summary>Total tries per chunk (1 initial + 2 retries).</summary>
    internal const int MaxAttemptsPerChunk = 3;

    /// <summary>Back-off before attempt <c>attempt+1</c>: 2s after the first failure, 4s after the second.</summary>
    internal static TimeSpan RetryDelay(int attempt) => TimeSpan.FromSeconds(2 * attempt);

    /// <summary>
    /// chunkIndexes lists the chunks still to send, and null means all of them. Chunks left out of
    /// it count as already confirmed when progress is worked out.
    /// </summary>
    internal static async Task<ChunkedUploadOutcome<TResponse>> RunAsync<TResponse>(
        SendChunk<TResponse> sendChunk,
        Func<Stream> openStream,
        long chunkSizeBytes,
        int chunkCount,
        Func<int, byte[], IFileSyncRequest> chunkRequestFactory,
        IReadOnlyCollection<int>? chunkIndexes,
        IProgress<double>? progress,
        Func<TimeSpan, CancellationToken, Task>? delay,
        CancellationToken cancellationToken)
        where TResponse : ApiResponse, new()
    {
        ArgumentNullException.ThrowIfNull(sendChunk);
        ArgumentNullException.ThrowIfNull(openStream);
        ArgumentNullException.ThrowIfNull(chunkRequestFactory);

        // Guard the protocol ONCE, for every caller: the generated code already enforces these,
        // but a raw consumer of this service (e.g. a GUI) must not ride on that.
        if (chunkSizeBytes <= 0 || chunkSizeBytes > Array.MaxLength)
            throw new ArgumentOutOfRangeException(nameof(chunkSizeBytes), chunkSizeBytes, "Chunk size must be between 1 and Array.MaxLength bytes.");
        if (chunkCount <= 0)
            throw new ArgumentOutOfRangeException(nameof(chunkCount), chunkCount, "Chunk count must be positive.");
        // Test-only seam: production always passes the real clock; tests pass an instant delay so the
        // back-off schedule can be asserted without burning real seconds.
        delay ??= Task.Delay;

        // Duplicates are removed and indexes sorted ascending, so forward-only streams are never
        // asked to move backwards.
        var pending = (chunkIndexes ?? Enumerable.Range(0, chunkCount).ToArray()).Distinct().OrderBy(i => i).ToList();
        var outOfRange = pending.Where(i => i is < 0 || i >= chunkCount).ToList();
        if (outOfRange.Count > 0)
            throw new ArgumentOutOfRangeException(nameof(chunkIndexes), $"Chunk indexes out of range 0..{chunkCount - 1}: {string.Join(",", outOfRange)}");

        // An empty plan counts as a completed run with zero chunks sent.
        if (pending.Count == 0)
            return new ChunkedUploadOutcome<TResponse> { FailureKind = FailureKind.None };
        // Cancellation before the run starts returns before the stream is opened, blaming the
        // first pending chunk.
        if (cancellationToken.IsCancellationRequested)
            return new ChunkedUploadOutcome<TResponse> { FailureKind = FailureKind.Cancelled, FailedChunkIndex = pending[0] };

        // Example: chunkCount 10 with pending {3, 7} gives doneBeforeRun 8. Halfway through chunk
        // 3, progress reports (8 + 0.5) / 10 = 0.85.
        var doneBeforeRun = chunkCount - pending.Count; // chunks confirmed by the server in earlier runs
        var sentThisRun = 0;
        double lastReported = -1;
        TResponse? lastResponse = null;
        // One buffer is reused for every chunk and also serves as the skip scratch for
        // forward-only streams.
        var buffer = new byte[chunkSizeBytes];

        // Reports only forward, non-regressing values.
        void ReportProgress(double value)
        {
            // A retry restarts per-chunk progress from 0, and this guard keeps the overall figure
            // from moving backwards.
            if (progress is null || value <= lastReported) return;
            lastReported = value;
            progress.Report(value);
        }

        // From here on, every exit disposes the stream, including returns and thrown exceptions.
        Stream stream = openStream() ?? throw new InvalidOperationException("openStream returned null.");
        try
        {
            // Ascending single pass, but each chunk is read at its OWN planned offset
            // (offset = index * chunkSizeBytes), so any subset of chunks can be sent without skipping bytes.
            long position = 0;
            foreach (var index in pending)
            {
                // The int index is widened to long before multiplying, so large files do not
                // overflow the offset.
                var offset = index * chunkSizeBytes;
                await MoveToAsync(stream, offset, position, buffer, cancellationToken).ConfigureAwait(false);

                var read = await ReadFullAsync(stream, buffer, cancellationToken).ConfigureAwait(false);
                // Forward-only streams skip from this position to the next chunk's offset.
                position = offset + read;
                var isLast = index == chunkCount - 1;
                // Only the final chunk may be short, and no chunk may be empty.
                if (read == 0 || (!isLast && read < buffer.Length))
                    throw new InvalidDataException($"Chunk {index}: read {read} bytes, expected {(isLast ? "> 0" : buffer.Length.ToString())}. The file is shorter than the upload plan.");

                // A full chunk passes the shared buffer itself, and the next chunk's read
                // overwrites it.
                var bytes = read == buffer.Length ? buffer : buffer.AsSpan(0, read).ToArray();
                var request = chunkRequestFactory(index, bytes);

                // Captured per chunk so the progress lambda keeps this chunk's base even after
                // sentThisRun moves on.
                var doneSoFar = doneBeforeRun + sentThisRun;
                // NoProgress (not null) when the caller has no progress sink — a generated call always
                // receives a real provider.
                var chunkProgress = progress is not null
                    ? new SyncProgress(p => ReportProgress((doneSoFar + Math.Clamp(p, 0, 1)) / chunkCount))
                    : (IProgress<double>)NoProgress.Instance;

                ApiCallOutcome<TResponse>? outcome = null;
                for (var attemptCount = 1; attemptCount <= MaxAttemptsPerChunk; attemptCount++)
                {
                    try
                    {
                        // A cancellation not caused by our token, such as a client timeout, falls
                        // through to the Transport branch and is retried.
                        outcome = await sendChunk(request, chunkProgress, cancellationToken).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                    {
                        return new ChunkedUploadOutcome<TResponse> { FailureKind = FailureKind.Cancelled, SentChunks = sentThisRun, FailedChunkIndex = index, LastResponse = lastResponse };
                    }
                    // A throwing send attempt (not a failure outcome) must not escape the loop with
                    // SentChunks lost — it is reported as a Transport failure, which is retryable.
                    catch (Exception ex)
                    {
                        outcome = new ApiCallOutcome<TResponse>
                        {
                            Response = new TResponse { Success = false, Message = ex.Message, StatusCode = System.Net.HttpStatusCode.ServiceUnavailable },
                            FailureKind = FailureKind.Transport
                        };
                    }
                    lastResponse = outcome.Response;

                    // Stop on success, on a kind IsRetryable rejects, or after the last allowed
                    // attempt.
                    var retryable = (outcome.FailureKind == FailureKind.None && outcome.Response.Success) || !IsRetryable(outcome.FailureKind) || attemptCount == MaxAttemptsPerChunk;
                    if (retryable) break;

                    // Delays are 2s after attempt 1 and 4s after attempt 2. No delay follows
                    // attempt 3.
                    try { await delay(RetryDelay(attemptCount), cancellationToken).ConfigureAwait(false); }
                    catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                    {
                        return new ChunkedUploadOutcome<TResponse> { FailureKind = FailureKind.Cancelled, SentChunks = sentThisRun, FailedChunkIndex = index, LastResponse = lastResponse };
                    }
                }

                // The loop runs at least once, so outcome is never null here.
                if (outcome!.FailureKind != FailureKind.None || !outcome.Response.Success)
                {
                    // A transport-level success with Success false is reported as ServerRejected.
                    var kind = outcome.FailureKind == FailureKind.None ? FailureKind.ServerRejected : outcome.FailureKind;
                    return new ChunkedUploadOutcome<TResponse> { FailureKind = kind, SentChunks = sentThisRun, FailedChunkIndex = index, LastResponse = lastResponse };
                }

                sentThisRun++;
                // Overall progress advances only after the server confirms the chunk.
                ReportProgress((double)(doneBeforeRun + sentThisRun) / chunkCount);
            }

            return new ChunkedUploadOutcome<TResponse> { FailureKind = FailureKind.None, SentChunks = sentThisRun, LastResponse = lastResponse };
        }
        finally
        {
            stream.Dispose();
        }
    }

    // Only these failure kinds are retried; every other kind aborts the run.
    internal static bool IsRetryable(FailureKind kind)
        => kind is FailureKind.Timeout or FailureKind.Transport or FailureKind.RateLimited or FailureKind.MaintenanceMode;

    /// <summary>
    /// Seekable streams seek to the chunk's planned offset; never-seekable streams read forward and
    /// skip to the target, so resume still works on them (just not for OUT-of-order sends).
    /// </summary>
    private static async Task MoveToAsync(Stream stream, long offset, long position, byte[] scratch, CancellationToken ct)
    {
        if (stream.CanSeek) { stream.Seek(offset, SeekOrigin.Begin); return; }
        // Pending is ascending, so offset is never behind position here.
        var skip = offset - position; // forward-only streams only move forward in this loop
        while (skip > 0)
        {
            // The cast is within int range because the count is capped by the scratch length.
            var skipped = await stream.ReadAsync(scratch.AsMemory(0, (int)Math.Min(scratch.Length, skip)), ct).ConfigureAwait(false);
            if (skipped == 0) break; // EOF; the caller's read returns 0 and reports the truncation
            skip -= skipped;
        }
    }

    // Fills the buffer like Stream.Read's contract guarantees — a single ReadAsync may legally
    // return fewer bytes than asked without being at EOF (pipes, network streams, throttled
    // sources), and treating that as a complete chunk would silently upload a wrong chunk.
    private static async Task<int> ReadFullAsync(Stream stream, byte[] buffer, CancellationToken ct)
    {
        var total = 0;
        while (total < buffer.Length)
        {
            var n = await stream.ReadAsync(buffer.AsMemory(total, buffer.Length - total), ct).ConfigureAwait(false);
            if (n == 0) break; // EOF
            total += n;
        }
        return total;
    }

    // No-op chunk progress for callers that don't track per-chunk progress.
    private sealed class NoProgress : IProgress<double>
    {
        public static readonly NoProgress Instance = new();
        public void Report(double value) { }
    }

    // Adapts a synchronous Report action (a local lambda) as an IProgress<double>.
    private sealed class SyncProgress : IProgress<double>
    {
        private readonly Action<double> _report;
        public SyncProgress(Action<double> report) { _report = report; }
        public void Report(double value) => _report(value);
    }
}
