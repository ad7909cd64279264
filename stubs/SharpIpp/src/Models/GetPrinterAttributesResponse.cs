// Stands in for SharpIpp.Models.GetPrinterAttributesResponse: the printer attributes a printer returned, with the
// decoded sections as they came on the wire. An attribute the printer did not return is null.
using SharpIpp.Protocol;
using SharpIpp.Protocol.Models;

namespace SharpIpp.Models;

/// <summary>
/// Maps only these printer attributes, a handful of the many SharpIpp's response has; each is read
/// from the printer-attributes group as text.
/// </summary>
public class GetPrinterAttributesResponse
{
    public List<IppSection> Sections { get; set; } = new();

    public string? PrinterMakeAndModel { get; set; }

    public string[]? DocumentFormatSupported { get; set; }

    public string[]? PrinterStateReasons { get; set; }

    public string? MediaDefault { get; set; }

    public MediaCol? MediaColDefault { get; set; }

    public PrintScaling? PrintScalingDefault { get; set; }

    public PrintScaling[]? PrintScalingSupported { get; set; }

    internal static GetPrinterAttributesResponse From(IppResponseMessage message)
    {
        var printer = message.PrinterAttributes;
        return new GetPrinterAttributesResponse
        {
            Sections = message.Sections,
            PrinterMakeAndModel = First(printer, "printer-make-and-model"),
            DocumentFormatSupported = All(printer, "document-format-supported"),
            PrinterStateReasons = All(printer, "printer-state-reasons"),
            MediaDefault = First(printer, "media-default"),
            MediaColDefault = printer.TryGetValue("media-col-default", out var col) ? MediaCol.From(col) : null,
            PrintScalingDefault = First(printer, "print-scaling-default") is { } keyword ? PrintScalingKeywords.Parse(keyword) : null,
            PrintScalingSupported = All(printer, "print-scaling-supported")?
                .Select(PrintScalingKeywords.Parse).OfType<PrintScaling>().ToArray(),
        };
    }

    static string? First(IReadOnlyDictionary<string, List<IppValue>> attributes, string name)
        => All(attributes, name)?.FirstOrDefault();

    static string[]? All(IReadOnlyDictionary<string, List<IppValue>> attributes, string name)
        => attributes.TryGetValue(name, out var values)
            ? values.Where(v => v.Value is not null).Select(v => v.Value!.ToString()!).ToArray()
            : null;
}
