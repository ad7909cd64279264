using SharpIpp;
using SharpIpp.Models;
using SharpIpp.Protocol.Models;

namespace GalriVio.Client.PrintLibrary.UI.MAUI.Services;

/// <summary>
/// Live IPP query of the printer the app sends to (ipp://host:631/ipp/print), independent of discovery: the printer's advertised
/// document formats, its current state and whether it has paper, plus its borderless capabilities.
/// </summary>
internal static class IppPrinterProbe
{
    /// <summary>
    /// Applies to each attempt separately, so QueryMediaAsync can take up to twice this (10 s) when
    /// its first attempt fails without timing out.
    /// </summary>
    private static readonly TimeSpan QueryTimeout = TimeSpan.FromSeconds(5);

    // Only the attributes answering "what does the printer accept" and "does it have paper". An empty format list means "unknown", not "accepts nothing".
    private static readonly string[] RequestedAttributes =
    [
        "printer-make-and-model",
        "document-format-supported",
        "media-ready",
        "printer-state-reasons",
    ];

    public static Uri BuildUri(string ipAddress, string resourcePath)
        => new("ipp://" + ipAddress + ":631/" + (string.IsNullOrEmpty(resourcePath) ? "ipp/print" : resourcePath));

    /// <summary>
    /// Query failures never throw out of here; they come back in Summary.Error with every other
    /// field empty.
    /// </summary>
    public static async Task<Summary> QueryAsync(Uri printerUri)
    {
        using var cts = new CancellationTokenSource(QueryTimeout);

        try
        {
            using var client = new SharpIppClient();

            var request = new GetPrinterAttributesRequest
            {
                OperationAttributes = new GetPrinterAttributesOperationAttributes
                {
                    PrinterUri = printerUri,
                    RequestingUserName = "GalriVioUser",
                    RequestedAttributes = RequestedAttributes,
                },
            };

            var response = await client.GetPrinterAttributesAsync(request, cts.Token).ConfigureAwait(false);
            return new Summary(
                MakeModel: response.PrinterMakeAndModel ?? "",
                Formats: Join(response.DocumentFormatSupported),
                MediaReady: Join(ReadRawValues(response.Sections, "media-ready")),
                StateReasons: Join(response.PrinterStateReasons),
                Error: "");
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
            // Because of the filter, only this method's own timeout lands here; any other
            // cancellation is reported by the general handler below.
            return new Summary("", "", "", "", $"no answer in {QueryTimeout.TotalSeconds:0} s");
        }
        catch (Exception ex)
        {
            return new Summary("", "", "", "", DescribeException(ex));
        }
    }

    private static readonly string[] MediaAttributes =
    [
        "media-default",
        "media-bottom-margin-supported", "media-left-margin-supported", "media-right-margin-supported", "media-top-margin-supported",
        "print-scaling-default", "print-scaling-supported",
    ];

    /// <summary>
    /// Query the capabilities that decide whether a photo can be printed borderless: the supported margins (0 on every side = borderless),
    /// the media-col-default margins, the default medium and the print-scaling defaults.
    /// </summary>
    public static async Task<string> QueryMediaAsync(Uri printerUri)
    {
        var withDefault = await QueryMediaCoreAsync(printerUri, includeColDefault: true).ConfigureAwait(false);
        // A timeout is returned without a retry, so an unresponsive printer costs at most one
        // timeout.
        if (withDefault.reached || withDefault.timedOut)
        {
            return withDefault.line;
        }

        // Not reached: retry once without media-col-default before reporting the failure.
        var retry = await QueryMediaCoreAsync(printerUri, includeColDefault: false).ConfigureAwait(false);
        // If the retry also fails, the first attempt's error is reported, because that request was
        // the complete one.
        return retry.reached ? retry.line : withDefault.line;
    }

    private static async Task<(bool reached, bool timedOut, string line)> QueryMediaCoreAsync(Uri printerUri, bool includeColDefault)
    {
        using var cts = new CancellationTokenSource(QueryTimeout);

        try
        {
            using var client = new SharpIppClient();

            var request = new GetPrinterAttributesRequest
            {
                OperationAttributes = new GetPrinterAttributesOperationAttributes
                {
                    PrinterUri = printerUri,
                    RequestingUserName = "GalriVioUser",
                    RequestedAttributes = includeColDefault ? [.. MediaAttributes, "media-col-default"] : MediaAttributes,
                },
            };

            var response = await client.GetPrinterAttributesAsync(request, cts.Token).ConfigureAwait(false);

            var bottom = ReadRawValues(response.Sections, "media-bottom-margin-supported").ToList();
            var left = ReadRawValues(response.Sections, "media-left-margin-supported").ToList();
            var right = ReadRawValues(response.Sections, "media-right-margin-supported").ToList();
            var top = ReadRawValues(response.Sections, "media-top-margin-supported").ToList();
            var margins = new[] { bottom, left, right, top };
            // "yes" only when every side lists 0 among its supported margins, e.g. b[0,300] l[0]
            // r[0] t[0] gives yes. If any side returned no values at all, the result is "unknown".
            var borderless = margins.Any(s => s.Count == 0)
                ? "unknown"
                : (margins.All(s => s.Contains("0")) ? "yes" : "no");

            var colDefault = response.MediaColDefault;
            // "?" marks a side absent from media-col-default. "none" means it was requested but
            // not returned; "not asked" means the retry left it out.
            var colDefaultText = colDefault is not null
                ? $"b{colDefault.MediaBottomMargin?.ToString() ?? "?"},l{colDefault.MediaLeftMargin?.ToString() ?? "?"},r{colDefault.MediaRightMargin?.ToString() ?? "?"},t{colDefault.MediaTopMargin?.ToString() ?? "?"}"
                : (includeColDefault ? "none" : "not asked");

            var scaling = response.PrintScalingDefault?.ToString().ToLowerInvariant() ?? "?";
            var scalingSupported = Join(response.PrintScalingSupported?.Select(s => s.ToString().ToLowerInvariant()));

            return (true, false, $"borderless={borderless}; default_margins={colDefaultText}; scaling={scaling}/[{scalingSupported}]; "
                + $"media_default={response.MediaDefault ?? ""}; "
                + $"margins_supported=b[{Join(bottom)}] l[{Join(left)}] r[{Join(right)}] t[{Join(top)}]");
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
            return (false, true, $"query failed: no answer in {QueryTimeout.TotalSeconds:0} s");
        }
        catch (Exception ex)
        {
            return (false, false, $"query failed: {DescribeException(ex)}");
        }
    }

    /// <summary>Cap on the appended error text so the message of a failed job stays readable.</summary>
    private const int MaxErrorPartLength = 150;

    /// <summary>Appends the printer's live state to a failed job's error.</summary>
    public static async Task<string> AppendPrinterInfoAsync(string error, Uri printerUri)
    {
        // Can delay the failure report by up to the 5 s query timeout.
        var info = await QueryAsync(printerUri).ConfigureAwait(false);
        // Only the caller's error is clipped, e.g. a 200-character error keeps its first 150
        // characters plus "…". The printer part is appended in full.
        var clipped = error.Length > MaxErrorPartLength ? error[..MaxErrorPartLength] + "…" : error;
        return $"{clipped} || {info}";
    }

    public static string DescribeException(Exception ex)
    {
        // An IPP error response carries the printer's status code.
        var status = (ex as SharpIpp.Exceptions.IppResponseException)?.ResponseMessage?.StatusCode;
        var inner = ex.InnerException;

        return $"{ex.GetType().Name}: {ex.Message}"
            + (status is null ? "" : $" [ipp={status}]")
            + (inner is null ? "" : $" | {inner.GetType().Name}: {inner.Message}");
    }

    /// <summary>
    /// Blank entries are dropped, and null gives an empty string rather than throwing.
    /// </summary>
    private static string Join(IEnumerable<string>? values)
        => values is null ? "" : string.Join(",", values.Where(v => !string.IsNullOrWhiteSpace(v)));

    /// <summary>
    /// Raw values of a named attribute as they were declared on the wire, whatever type the model resolved it to.
    /// </summary>
    private static IEnumerable<string> ReadRawValues(List<IppSection>? sections, string name)
    {
        if (sections is null)
        {
            yield break;
        }

        foreach (var section in sections)
        {
            // An empty name means a further value of the previous attribute.
            string? current = null;

            foreach (var attribute in section.Attributes)
            {
                if (!string.IsNullOrEmpty(attribute.Name))
                {
                    current = attribute.Name;
                }

                // Once a name matches, the following unnamed values are yielded too, until a
                // different non-empty name appears.
                if (current != name || attribute.Value is null)
                {
                    continue;
                }

                // Values are compared as text, which is why the borderless check looks for "0".
                yield return attribute.Value.ToString() ?? "";
            }

            current = null;
        }
    }

    /// <param name="MakeModel">printer-make-and-model.</param>
    /// <param name="Formats">document-format-supported.</param>
    /// <param name="MediaReady">media-ready.</param>
    /// <param name="StateReasons">printer-state-reasons, e.g. "media-empty-error".</param>
    /// <param name="Error">Empty on a successful query; otherwise why it failed.</param>
    public sealed record Summary(string MakeModel, string Formats, string MediaReady, string StateReasons, string Error)
    {
        /// <summary>image/jpeg among the advertised formats.</summary>
        public string JpegVerdict => Formats.Length == 0 ? "unknown" : (Formats.Split(',').Any(f => f.Equals("image/jpeg", StringComparison.OrdinalIgnoreCase)) ? "yes" : "no");

        /// <summary>Single column with the JPEG verdict in front of the formats.</summary>
        public string FormatsWithVerdict => "jpeg=" + JpegVerdict + "; " + Formats;

        /// <summary>
        /// On failure, only the error is shown, because the other fields are empty.
        /// </summary>
        public override string ToString()
            => Error.Length > 0
                ? "printer query failed: " + Error
                : $"printer make={MakeModel}; jpeg={JpegVerdict}; state={StateReasons}; media-ready={MediaReady}; formats={Formats}";
    }
}
