namespace GalriVio.TelemetryLibrary.Core.Constants
{
    /// <summary>
    /// Registered funnel milestone names.
    /// </summary>
    public static class FunnelEventNames
    {
        /// <summary>
        /// These strings are the wire values. Renaming one changes what clients send and what
        /// ClientReported matches.
        /// </summary>
        public const string CameraReady = "camera_ready";
        public const string FirstCapture = "first_capture";
        public const string SignedIn = "signed_in";

        /// <summary>
        /// SignedIn and every name from here down are absent from ClientReported. The
        /// first_ai_generation names pair with EventCloudId.
        /// </summary>
        public const string EventCreated = "event_created";
        public const string FirstAiGenerationOk = "first_ai_generation_ok";

        public const string FirstAiGenerationFailed = "first_ai_generation_failed";

        /// <summary>Max length for the Detail field on POST /telemetry/funnelevent.</summary>
        public const int MaxDetailLength = 64;

        /// <summary>Event names a client may report directly through POST /telemetry/funnelevent.</summary>
        public static readonly string[] ClientReported =
        {
            CameraReady,
            FirstCapture
        };
    }
}
