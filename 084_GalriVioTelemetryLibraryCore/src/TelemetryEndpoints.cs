namespace GalriVio.TelemetryLibrary.Core
{
    /// <summary>Route fragments for the telemetry controller.</summary>
    public static class TelemetryEndpoints
    {
        /// <summary>
        /// Keep this in step with the route named in the FunnelEvent summaries.
        /// </summary>
        public const string FunnelEvent = "telemetry/funnelevent";
    }
}
