namespace GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces
{
    /// <summary>
    /// Notifies consumers that a capture countdown has started.
    /// </summary>
    public interface ICaptureCountdownObserver
    {
        /// <summary>
        /// Seconds is a double, so fractional countdown lengths pass through unchanged.
        /// </summary>
        void OnCaptureCountdownStarted(double seconds);
    }
}
