// Stands in for SharpIpp.Protocol.Models.PrintScaling: the print-scaling keywords (PWG 5100.13).
namespace SharpIpp.Protocol.Models;

public enum PrintScaling
{
    Auto,
    AutoFit,
    Fill,
    Fit,
    None,
}
