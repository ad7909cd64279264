namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Exceptions
{
    /// <summary>
    /// Raised when a camera is reachable but not in a capturable state.
    /// <see cref="ErrorCode"/> is the stable telemetry identifier; the message is surfaced in the UI error banner.
    /// </summary>
    public sealed class CameraUnavailableException : Exception
    {
        /// <summary>Stable identifier for telemetry/aggregation.</summary>
        public string ErrorCode { get; }

        /// <summary>
        /// errorCode defaults to CAMERA_UNAVAILABLE. Pass a specific code to keep causes apart in
        /// telemetry aggregation.
        /// </summary>
        public CameraUnavailableException(string message, Exception innerException, string errorCode = "CAMERA_UNAVAILABLE")
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }
    }
}
