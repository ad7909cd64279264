using GalriVio.PrintLibrary.Core.Models;

namespace GalriVio.Client.PrintLibrary.Services;

/// <summary>
/// Stands in for the client of a DNP WCM network print module (the "wcm://host" printer). The
/// module's HTTP interface is not known to this build, so the stand-in reports no module: a probe
/// never finds one, no WCM print size is resolved and nothing is printed.
/// </summary>
public static class WcmClient
{
    /// <summary>False: no WCM module is reachable through this stand-in.</summary>
    public static Task<bool> PingAsync(string host) => Task.FromResult(false);

    /// <summary>Null: no WCM print size is known for the declared size.</summary>
    public static string? ResolvePrintSize(DeclaredPrintSize? declared, bool use2InchCut) => null;

    /// <summary>False: the job is not sent anywhere.</summary>
    public static Task<bool> PrintAsync(string host, byte[] imageData, string printSize, int widthPx, int heightPx,
        int quantity, string completionNotify) => Task.FromResult(false);
}
