using System.Runtime.CompilerServices;

namespace GalriVio.Tests;

/// <summary>The fixed addresses the code names point at this machine for every test (no test reaches an outside address).</summary>
internal static class LoopbackSettings
{
    [ModuleInitializer]
    internal static void PointAtLoopback()
    {
        // The GoPro's 10.5.5.9: nothing listens on loopback port 9, so the camera is absent unless a test starts its stand-in.
        Environment.SetEnvironmentVariable("GALRIVIO_GOPRO_ADDRESS", GoProAbsent);
    }

    internal const string GoProAbsent = "127.0.0.1:9";
}
