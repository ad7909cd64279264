using System.Runtime.CompilerServices;

namespace GalriVio.Tests;

/// <summary>
/// Every test runs with the fixed addresses the program's code names pointed at this machine (the
/// GALRIVIO_* settings the README describes), so that no test sends anything outside it. A program a
/// test starts inherits them.
/// </summary>
internal static class LoopbackSettings
{
    /// <summary>Nothing listens on this machine's discard port: an API or web check there is refused at once.</summary>
    public const string Nowhere = "http://127.0.0.1:9/";

    [ModuleInitializer]
    internal static void Set()
    {
        Environment.SetEnvironmentVariable("GALRIVIO_API_HOST", Nowhere);
        Environment.SetEnvironmentVariable("GALRIVIO_API_BACKUP_HOST", Nowhere);
        // "," is a list of no hosts (an empty variable can't be set from .NET): nothing is pinged and the
        // web check alone decides, so the program is offline unless a test points it at a stand-in.
        Environment.SetEnvironmentVariable("GALRIVIO_CONNECTIVITY_PING_HOSTS", ",");
        Environment.SetEnvironmentVariable("GALRIVIO_CONNECTIVITY_URL", Nowhere);
        // Twilio's API (the SMS tab's account check): the API stand-in's, when a test starts it.
        Environment.SetEnvironmentVariable("GALRIVIO_TWILIO_API_HOST", Nowhere);
        // The GoPro's 10.5.5.9: nothing listens on loopback port 9, so the camera is absent unless a test starts its stand-in.
        Environment.SetEnvironmentVariable("GALRIVIO_GOPRO_ADDRESS", GoProAbsent);
        // The robots' private defaults (and a new event's 192.168.5.1): the arm is on this machine, absent unless a test starts its stand-in.
        Environment.SetEnvironmentVariable("GALRIVIO_ROBOT_IP_ADDRESS", "127.0.0.1");
    }

    internal const string GoProAbsent = "127.0.0.1:9";
}
