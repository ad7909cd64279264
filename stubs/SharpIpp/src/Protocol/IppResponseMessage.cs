// Stands in for SharpIpp.Protocol.IppResponseMessage: a decoded IPP response, with its sections as on the wire
// and the printer-attributes group by attribute name.
using SharpIpp.Protocol.Models;

namespace SharpIpp.Protocol;

sealed class IppResponseMessage : IIppResponseMessage
{
    internal IppResponseMessage(IppStatusCode statusCode, List<IppSection> sections, Dictionary<string, List<IppValue>> printerAttributes)
    {
        StatusCode = statusCode;
        Sections = sections;
        PrinterAttributes = printerAttributes;
    }

    public IppStatusCode StatusCode { get; }

    internal List<IppSection> Sections { get; }

    internal Dictionary<string, List<IppValue>> PrinterAttributes { get; }
}
