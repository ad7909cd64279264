using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.BaseClassLibrary.Core.Interfaces;
using GalriVio.BaseClassLibrary.Core.Responses;
using GalriVio.Client.ApiClientLibrary.Models;

namespace GalriVio.Client.ApiClientLibrary.Interfaces;

/// <summary>
/// Provides methods for sending API requests and uploading files with progress and network monitoring.
/// </summary>
public interface IApiClientService
{
    /// <summary>
    /// Indicates whether the device has internet connectivity.
    /// </summary>
    bool IsInternetConnected { get; }

    /// <summary>
    /// Indicates whether the API service is reachable.
    /// </summary>
    bool IsServiceAvailable { get; }

    /// <summary>
    /// Occurs when the internet connectivity state changes.
    /// </summary>
    event EventHandler<bool>? InternetConnectivityChanged;

    /// <summary>
    /// Occurs when the API service availability changes.
    /// </summary>
    event EventHandler<bool>? ServiceAvailabilityChanged;

    /// <summary>
    /// Occurs when an unauthorized response is detected.
    /// </summary>
    event EventHandler? UnauthorizedRequestDetected;
 
    /// <summary>
    /// Contract with a request body. It takes no cancellation token, and both outcome defaults
    /// below delegate to this or its no-body overload.
    /// </summary>
    Task<Response> SendPostRequest<Request, Response>(
        string endpoint,
        Request request,
        int TimeoutSeconds = 60,
        Dictionary<string, string>? customHeaders = null)
        where Response : ApiResponse, new();

    Task<Response> SendPostRequest<Response>(
        string endpoint,
        int TimeoutSeconds = 60,
        Dictionary<string, string>? customHeaders = null)
        where Response : ApiResponse, new();

    /// <summary>
    /// Raised when an authenticated request is rejected.
    /// The default implementation ignores subscriptions.
    /// </summary>
    event EventHandler<RequestRejectedEventArgs>? RequestRejected
    {
        // Empty accessors: a handler added to an implementation that does not override this event
        // is silently dropped and never called, and removing one is a no-op.
        add { }
        remove { }
    }

    /// <summary>
    /// Sends a POST request and returns the response together with a
    /// <see cref="FailureKind"/> describing why the call did NOT succeed.
    /// </summary>
    async Task<ApiCallOutcome<Response>> SendPostRequestWithOutcomeAsync<Request, Response>(
        string endpoint,
        Request request,
        int TimeoutSeconds = 60,
        Dictionary<string, string>? customHeaders = null,
        CancellationToken cancellationToken = default)
        where Response : ApiResponse, new()
    {
        // Compatibility default for implementations that do not override the
        // outcome API: tag as Unknown rather than guessing.
        var response = await SendPostRequest<Request, Response>(endpoint, request, TimeoutSeconds, customHeaders);
        // Unknown rather than None: this default cannot tell success from failure, so callers must
        // inspect Response itself and must not read this outcome as either a success or a
        // classified failure.
        return new ApiCallOutcome<Response>
        {
            Response = response,
            FailureKind = FailureKind.Unknown
        };
    }

    /// <summary>
    /// Sends a POST request (no body) and returns the response together with a
    /// <see cref="FailureKind"/> describing why the call did NOT succeed.
    /// </summary>
    async Task<ApiCallOutcome<Response>> SendPostRequestWithOutcomeAsync<Response>(
        string endpoint,
        int TimeoutSeconds = 60,
        Dictionary<string, string>? customHeaders = null,
        CancellationToken cancellationToken = default)
        where Response : ApiResponse, new()
    {
        // Same delegation as the overload with a body; the outcome is again tagged Unknown
        // whatever the response holds.
        var response = await SendPostRequest<Response>(endpoint, TimeoutSeconds, customHeaders);
        return new ApiCallOutcome<Response>
        {
            Response = response,
            FailureKind = FailureKind.Unknown
        };
    }

    /// <summary>
    /// Sends a multipart/form-data upload with progress reporting and cancellation.
    /// </summary>
    /// <typeparam name="Request">The request type implementing <see cref="IFileSyncRequest"/>.</typeparam>
    /// <typeparam name="Response">The response type implementing <see cref="ApiResponse"/>.</typeparam>
    /// <param name="endpoint">API endpoint.</param>
    /// <param name="request">Request to serialize and upload.</param>
    /// <param name="progress">Progress reporter (0..100).</param>
    /// <param name="TimeoutSeconds">HTTP timeout in seconds.</param>
    /// <param name="customHeaders">Optional per-request headers (e.g., Authorization).</param>
    /// <param name="bufferSize">Upload stream buffer size.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    [Obsolete("Use SendUploadWithOutcomeAsync: StatusCode cannot distinguish a server " +
              "rejection from never reaching the server (timeout=408, no-network=424, " +
              "unexpected=400), so retry decisions based on it lose recoverable uploads. " +
              "See FailureKind.")]
    Task<Response> SendUploadWithProgress<Request, Response>(
        string endpoint,
        IFileSyncRequest request,
        IProgress<double> progress,
        int TimeoutSeconds = 60,
        Dictionary<string, string>? customHeaders = null,
        int bufferSize = 4096,
        CancellationToken cancellationToken = default)
        where Response : ApiResponse, new();

    /// <summary>
    /// Uploads a prepared file using multipart/form-data like
    /// <c>SendUploadWithProgress</c> and returns the response together with a
    /// <see cref="FailureKind"/> describing why the call did NOT succeed.
    /// </summary>
    async Task<ApiCallOutcome<Response>> SendUploadWithOutcomeAsync<Request, Response>(
        string endpoint,
        IFileSyncRequest request,
        IProgress<double> progress,
        int TimeoutSeconds = 60,
        Dictionary<string, string>? customHeaders = null,
        int bufferSize = 4096,
        CancellationToken cancellationToken = default)
        where Response : ApiResponse, new()
    {
        // Default implementation preserves compatibility for implementations
        // that do not override the outcome API: it delegates and returns the
        // response tagged as Unknown.
#pragma warning disable CS0618
        var response = await SendUploadWithProgress<Request, Response>(
            endpoint, request, progress, TimeoutSeconds, customHeaders, bufferSize, cancellationToken);
#pragma warning restore CS0618
        // Tagged Unknown even after an upload that completed, so retry logic keyed on FailureKind
        // gets no guidance from this default; only an override supplies a real classification.
        return new ApiCallOutcome<Response>
        {
            Response = response,
            FailureKind = FailureKind.Unknown
        };
    }

    /// <summary>
    /// Sends a file in chunks to the chunked-upload endpoint;
    /// the per-chunk request type is carried by <paramref name="chunkRequestFactory"/>.
    /// </summary>
    /// <typeparam name="TChunkResponse">The per-chunk response type implementing <see cref="ApiResponse"/>.</typeparam>
    /// <param name="chunkEndpoint">API endpoint for a single chunk upload.</param>
    /// <param name="openStream">Opens the stream the chunks are read from.</param>
    /// <param name="chunkSizeBytes">Size of every chunk (the last chunk may be smaller).</param>
    /// <param name="chunkCount">Total number of chunks to send.</param>
    /// <param name="chunkRequestFactory">
    /// Builds the per-chunk request: (chunkIndex, chunkBytes) -> an
    /// <see cref="IFileSyncRequest"/> for that chunk.
    /// </param>
    /// <param name="chunkIndexes">
    /// Optional explicit chunk indexes to upload/retry. When null, all chunks are sent.
    /// </param>
    /// <param name="progress">Reports overall upload progress.</param>
    /// <param name="chunkTimeoutSeconds">HTTP timeout applied to each individual chunk request.</param>
    /// <param name="cancellationToken">Cancellation token, forwarded to each chunk request.</param>
    Task<ChunkedUploadOutcome<TChunkResponse>> SendChunksAsync<TChunkResponse>(
        string chunkEndpoint,
        Func<Stream> openStream,
        long chunkSizeBytes,
        int chunkCount,
        Func<int, byte[], IFileSyncRequest> chunkRequestFactory,
        IReadOnlyCollection<int>? chunkIndexes = null,
        IProgress<double>? progress = null,
        int chunkTimeoutSeconds = 120,
        CancellationToken cancellationToken = default)
        where TChunkResponse : ApiResponse, new()
    {
        // Every chunk goes through SendUploadWithOutcomeAsync, so per-chunk failure kinds are only
        // as precise as that method's implementation; with the default above, every chunk comes
        // back tagged Unknown. Chunk requests carry no custom headers. The buffer is 81920 bytes
        // instead of the 4096 default, so a 2 MB chunk is copied in 26 rounds rather than 512. The
        // chunk timeout applies to each chunk request on its own, not to the whole file.
        return GalriVio.Client.ApiClientLibrary.Services.ChunkedUploader.RunAsync<TChunkResponse>(
            (request, chunkProgress, token) => SendUploadWithOutcomeAsync<IFileSyncRequest, TChunkResponse>(
                chunkEndpoint,
                request,
                chunkProgress,
                chunkTimeoutSeconds,
                null,
                bufferSize: 81920,
                token),
            openStream,
            chunkSizeBytes,
            chunkCount,
            chunkRequestFactory,
            chunkIndexes,
            progress,
            null,
            cancellationToken);
    }

    /// <summary>
    /// Streams the body of <paramref name="url"/> into a caller-supplied writable
    /// stream and reports the result as a <see cref="DownloadOutcome"/>.
    /// Not supported by default.
    /// </summary>
    Task<DownloadOutcome> DownloadToStreamAsync(
        string url,
        Func<Stream> openDestination,
        IProgress<double>? progress = null,
        int timeoutSeconds = 300,
        CancellationToken cancellationToken = default)
        => throw new System.NotSupportedException($"{GetType().Name} does not implement DownloadToStreamAsync.");

    /// <summary>
    /// Downloads the body of <paramref name="url"/> into
    /// <see cref="DownloadOutcome.Data"/>. Not supported by default.
    /// </summary>
    Task<DownloadOutcome> DownloadBytesAsync(
        string url,
        IProgress<double>? progress = null,
        int timeoutSeconds = 300,
        CancellationToken cancellationToken = default)
        => throw new System.NotSupportedException($"{GetType().Name} does not implement DownloadBytesAsync.");

    /// <summary>
    /// The host this client currently sends API requests to. Not supported by default.
    /// </summary>
    string ActiveBaseUrl
        => throw new System.NotSupportedException($"{GetType().Name} does not implement ActiveBaseUrl.");

    /// <summary>
    /// The per-request headers this client applies to its own API calls.
    /// Not supported by default.
    /// </summary>
    IReadOnlyDictionary<string, string> GetStandardHeaders()
        => throw new System.NotSupportedException($"{GetType().Name} does not implement GetStandardHeaders.");

    /// <summary>
    /// Reports to the client that a specific base URL was unreachable.
    /// A no-op by default.
    /// </summary>
    void ReportHostUnreachable(string baseUrl)
    {
    }
}
