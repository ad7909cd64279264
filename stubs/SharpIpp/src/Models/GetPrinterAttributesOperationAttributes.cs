// Stands in for SharpIpp.Models.GetPrinterAttributesOperationAttributes: the operation attributes of a
// Get-Printer-Attributes request.
namespace SharpIpp.Models;

public class GetPrinterAttributesOperationAttributes
{
    /// <summary>printer-uri, e.g. ipp://192.168.1.20:631/ipp/print.</summary>
    public Uri? PrinterUri { get; set; }

    /// <summary>requesting-user-name.</summary>
    public string? RequestingUserName { get; set; }

    /// <summary>requested-attributes; null asks for the printer's default set ("all" is not implied).</summary>
    public string[]? RequestedAttributes { get; set; }
}
