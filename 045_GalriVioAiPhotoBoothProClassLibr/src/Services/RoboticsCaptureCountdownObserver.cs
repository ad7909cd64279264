using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.RoboticsLibrary.Interfaces;
using System.Threading.Tasks;

namespace GalriVio.AiPhotoBoothProClassLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Forwards the session's capture-countdown start to the robotics service, if one is
    /// registered, without blocking the caller.
    /// </summary>
    public sealed class RoboticsCaptureCountdownObserver : ICaptureCountdownObserver
    {
        private readonly IRoboticsService? _robotics;

        public RoboticsCaptureCountdownObserver(IRoboticsService? robotics = null)
        {
            _robotics = robotics;
        }

        public void OnCaptureCountdownStarted(double seconds)
        {
            // With no robotics service registered this is a no-op.
            if (_robotics == null) return;
            // The task is discarded, so the caller never waits on it and never sees errors from
            // StartCaptureCountdownAsync.
            _ = Task.Run(() => _robotics.StartCaptureCountdownAsync(seconds));
        }
    }
}
