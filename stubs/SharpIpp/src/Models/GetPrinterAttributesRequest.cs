// Stands in for SharpIpp.Models.GetPrinterAttributesRequest: an IPP Get-Printer-Attributes request.
namespace SharpIpp.Models;

public class GetPrinterAttributesRequest
{
    public GetPrinterAttributesOperationAttributes? OperationAttributes { get; set; }
}
