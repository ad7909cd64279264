using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GalriVio.BaseClassLibrary.Core.Interfaces;
using GalriVio.BaseClassLibrary.Core.Responses;

namespace GalriVio.Client.ApiClientLibrary.Models;

/// <summary>
/// Describes a request the server rejected. <see cref="ResultCode"/> and
/// <see cref="ResultCodeName"/> mirror the API error body's <c>resultCode</c> /
/// <c>resultCodeName</c> fields.
/// </summary>
public sealed class RequestRejectedEventArgs : EventArgs
{
    /// <summary>
    /// The HTTP status code returned by the server.
    /// </summary>
    public HttpStatusCode StatusCode { get; init; }

    /// <summary>
    /// The API's own <c>resultCode</c> value from the error response body, when
    /// the body could be parsed as an API error; <c>null</c> otherwise.
    /// </summary>
    public int? ResultCode { get; init; }

    /// <summary>
    /// The API's own <c>resultCodeName</c> value from the error response body,
    /// when the body could be parsed as an API error; <c>null</c> otherwise.
    /// </summary>
    public string? ResultCodeName { get; init; }

    /// <summary>
    /// The API's human-readable error message from the error response body, when available.
    /// </summary>
    public string? Message { get; init; }

    /// <summary>
    /// The request endpoint or absolute request URI that was being sent when this
    /// event fired.
    /// </summary>
    public string Endpoint { get; init; } = string.Empty;

    /// <summary>
    /// The API base URL the request was sent to.
    /// </summary>
    public string BaseUrl { get; init; } = string.Empty;
}

/// <summary>
/// Represents one download attempt against a server-provided URL. Unlike the API
/// helpers — which always require an <see cref="ApiResponse"/> body — this carries
/// raw bytes, so it is its own type rather than reusing <see cref="ApiCallOutcome{T}"/>.
/// </summary>
/// <remarks>
/// <see cref="ReachedServer"/> is <c>true</c> for <see cref="FailureKind.None"/>,
/// <see cref="FailureKind.ServerError"/> and <see cref="FailureKind.ServerRejected"/>,
/// and <c>false</c> for every other <see cref="FailureKind"/>.
/// </remarks>
public sealed class DownloadOutcome
{
    /// <summary>
    /// Categorized failure, or <see cref="FailureKind.None"/> on success.
    /// </summary>
    public required FailureKind FailureKind { get; init; }

    /// <summary>True only for <see cref="FailureKind.None"/>.</summary>
    public bool Success => FailureKind == FailureKind.None;

    /// <summary>
    /// True when the server answered with success, a server error or a rejection.
    /// </summary>
    public bool ReachedServer => FailureKind is
        FailureKind.None
        or FailureKind.ServerError
        or FailureKind.ServerRejected;

    /// <summary>
    /// The HTTP status code, when the server responded; <c>null</c> otherwise.
    /// </summary>
    public HttpStatusCode? StatusCode { get; init; }

    /// <summary>
    /// The number of bytes streamed into the destination during this attempt.
    /// </summary>
    public long BytesWritten { get; init; }

    /// <summary>
    /// The server-reported Content-Length of the response body, when present;
    /// <c>null</c> otherwise.
    /// </summary>
    public long? ContentLength { get; init; }

    /// <summary>
    /// A short human-readable description of the failure, or <c>null</c> on
    /// success. Meant for display and logs — branch on <see cref="FailureKind"/> /
    /// <see cref="StatusCode"/> instead.
    /// </summary>
    public string? Message { get; init; }

    /// <summary>
    /// The downloaded body, when the download was buffered; <c>null</c> otherwise.
    /// </summary>
    public byte[]? Data { get; init; }
}

/// <summary>
/// Wraps any <see cref="HttpContent"/> and reports how many bytes of it have been
/// written to the outgoing stream. Used for multipart/form-data uploads.
/// </summary>
public class ProgressableStreamContent : HttpContent
{
    private readonly HttpContent _content;
    private readonly int _bufferSize;
    private readonly Action<long, long> _progress;

    public ProgressableStreamContent(
        HttpContent content,
        Action<long, long> progress,
        int bufferSize = 4096)
    {
        _content = content ?? throw new ArgumentNullException(nameof(content));
        _bufferSize = bufferSize;
        _progress = progress ?? throw new ArgumentNullException(nameof(progress));

        // Copies the inner content's headers, such as a multipart Content-Type with its boundary,
        // onto the wrapper. Only the wrapper is attached to the request, so without this the
        // server would not get them.
        foreach (var header in _content.Headers)
        {
            Headers.TryAddWithoutValidation(header.Key, header.Value);
        }
    }

    /// <summary>
    /// The overload without a token runs the same copy loop with CancellationToken.None, so both
    /// paths report progress the same way.
    /// </summary>
    protected override Task SerializeToStreamAsync(Stream stream, TransportContext? context)
    {
        return SerializeToStreamAsync(stream, context, CancellationToken.None);
    }

    protected override async Task SerializeToStreamAsync(
        Stream stream,
        TransportContext? context,
        CancellationToken cancellationToken)
    {
        // bufferSize must be positive; a negative value throws on this allocation.
        var buffer = new byte[_bufferSize];
        // When the inner content has no Content-Length, size stays -1 and that -1 is passed as the
        // total to every progress call, so callbacks must not divide by it.
        TryComputeLength(out var size);
        var uploaded = 0L;

        var contentStream = await _content.ReadAsStreamAsync(cancellationToken);
        try
        {
            int length;
            // Reads until the inner stream returns 0 bytes. Progress fires after each write with
            // the running total: 10,000 bytes with a 4096 buffer report 4096, 8192, then 10000.
            while ((length = await contentStream.ReadAsync(buffer.AsMemory(0, buffer.Length), cancellationToken)) > 0)
            {
                await stream.WriteAsync(buffer.AsMemory(0, length), cancellationToken);
                uploaded += length;
                _progress(uploaded, size);
            }
        }
        finally
        {
            // Disposes only the stream read from the inner content; the content itself is released
            // in Dispose.
            contentStream?.Dispose();
        }
    }

    /// <summary>
    /// Reports the inner content's declared length, letting the request carry a Content-Length;
    /// returning false leaves the length unknown to the HTTP stack.
    /// </summary>
    protected override bool TryComputeLength(out long length)
    {
        if (_content.Headers.ContentLength is not null)
        {
            length = _content.Headers.ContentLength.Value;
            return true;
        }

        length = -1L;
        return false;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The wrapper owns the inner content: disposing the wrapper disposes the wrapped
            // content too, so that content must not be reused afterwards.
            _content.Dispose();
        }

        base.Dispose(disposing);
    }
}
