// Part of the SharpIpp stand-in: the wire keywords of PrintScaling.
namespace SharpIpp.Protocol.Models;

static class PrintScalingKeywords
{
    internal static PrintScaling? Parse(string keyword) => keyword switch
    {
        "auto" => PrintScaling.Auto,
        "auto-fit" => PrintScaling.AutoFit,
        "fill" => PrintScaling.Fill,
        "fit" => PrintScaling.Fit,
        "none" => PrintScaling.None,
        _ => null,
    };
}
