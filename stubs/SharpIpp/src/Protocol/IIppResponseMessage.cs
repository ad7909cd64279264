// Stands in for SharpIpp.Protocol.IIppResponseMessage: a decoded IPP response.
using SharpIpp.Protocol.Models;

namespace SharpIpp.Protocol;

public interface IIppResponseMessage
{
    IppStatusCode StatusCode { get; }
}
