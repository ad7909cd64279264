// Stands in for SharpIpp.Exceptions.IppResponseException: the printer answered with an IPP error status.
using SharpIpp.Protocol;

namespace SharpIpp.Exceptions;

public class IppResponseException : Exception
{
    public IppResponseException(string message, IIppResponseMessage responseMessage) : base(message)
    {
        ResponseMessage = responseMessage;
    }

    public IIppResponseMessage ResponseMessage { get; set; }
}
