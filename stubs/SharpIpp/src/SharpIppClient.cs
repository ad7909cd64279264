// Stands in for SharpIpp.SharpIppClient: sends IPP requests to a printer over HTTP (RFC 8010) and decodes the
// answers. Only Get-Printer-Attributes is called by the code.
using SharpIpp.Exceptions;
using SharpIpp.Models;
using SharpIpp.Protocol;

namespace SharpIpp;

/// <summary>
/// SharpIpp's client offers the other IPP operations too and can be handed an HttpClient; here only
/// Get-Printer-Attributes exists and the client always makes its own HttpClient.
/// </summary>
public class SharpIppClient : IDisposable
{
    const ushort GetPrinterAttributesOperation = 0x000B;

    readonly HttpClient httpClient = new();
    int lastRequestId;

    public async Task<GetPrinterAttributesResponse> GetPrinterAttributesAsync(GetPrinterAttributesRequest request, CancellationToken cancellationToken = default)
    {
        var operation = request.OperationAttributes
            ?? throw new ArgumentException("OperationAttributes is required", nameof(request));
        var printerUri = operation.PrinterUri
            ?? throw new ArgumentException("PrinterUri is required", nameof(request));

        var body = IppEncoding.EncodeGetPrinterAttributes(
            GetPrinterAttributesOperation,
            Interlocked.Increment(ref lastRequestId),
            printerUri,
            operation.RequestingUserName,
            operation.RequestedAttributes);

        var message = await SendAsync(printerUri, body, cancellationToken).ConfigureAwait(false);
        return GetPrinterAttributesResponse.From(message);
    }

    async Task<IppResponseMessage> SendAsync(Uri printerUri, byte[] body, CancellationToken cancellationToken)
    {
        using var content = new ByteArrayContent(body);
        content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/ipp");

        using var httpResponse = await httpClient.PostAsync(ToHttpUri(printerUri), content, cancellationToken).ConfigureAwait(false);
        httpResponse.EnsureSuccessStatusCode();
        var bytes = await httpResponse.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);

        var message = IppEncoding.DecodeResponse(bytes);
        // Status codes from 0x0400 up are client and server errors (RFC 8011, 13.1).
        if ((int)message.StatusCode >= 0x0400)
        {
            throw new IppResponseException($"Printer returned error code {message.StatusCode}", message);
        }

        return message;
    }

    /// <summary>ipp://host/path is reached as http://host:631/path, ipps:// as https:// (RFC 7472, RFC 3510).</summary>
    static Uri ToHttpUri(Uri printerUri)
    {
        var scheme = printerUri.Scheme.ToLowerInvariant();
        var builder = new UriBuilder(printerUri)
        {
            Scheme = scheme switch
            {
                "ipp" => Uri.UriSchemeHttp,
                "ipps" => Uri.UriSchemeHttps,
                _ => scheme,
            },
        };
        if (scheme is "ipp" or "ipps")
        {
            builder.Port = printerUri.Port > 0 ? printerUri.Port : 631;
        }

        return builder.Uri;
    }

    public void Dispose()
    {
        httpClient.Dispose();
    }
}
