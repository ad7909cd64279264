using System.Threading;

namespace GalriVio.Client.CaptureLibrary.Diagnostics
{
    /// <summary>
    /// Process-wide counts of the camera resources that are open (devices, capture sessions,
    /// preview readers) and of the calls left running after a timeout. Written to the camera log
    /// and to telemetry so a leak of hardware resources can be seen.
    /// </summary>
    public static class CameraResourceCounters
    {
        private static int _liveDevices;
        private static int _liveSessions;
        private static int _livePreviewReaders;
        private static int _orphanedCalls;
        private static int _probeRuns;
        private static int _probeFailures;
        private static int _selfRestarts;

        public static int LiveDevices => Volatile.Read(ref _liveDevices);
        public static int LiveSessions => Volatile.Read(ref _liveSessions);
        public static int LivePreviewReaders => Volatile.Read(ref _livePreviewReaders);
        public static int OrphanedCalls => Volatile.Read(ref _orphanedCalls);
        public static int ProbeFailures => Volatile.Read(ref _probeFailures);
        public static int SelfRestarts => Volatile.Read(ref _selfRestarts);

        public static void DeviceOpened() => Interlocked.Increment(ref _liveDevices);
        public static void DeviceDisposed() => Interlocked.Decrement(ref _liveDevices);
        public static void SessionOpened() => Interlocked.Increment(ref _liveSessions);
        public static void SessionClosed() => Interlocked.Decrement(ref _liveSessions);
        public static void PreviewReaderOpened() => Interlocked.Increment(ref _livePreviewReaders);
        public static void PreviewReaderClosed() => Interlocked.Decrement(ref _livePreviewReaders);
        public static void ProbeRun() => Interlocked.Increment(ref _probeRuns);
        public static void ProbeFailed() => Interlocked.Increment(ref _probeFailures);
        public static void SelfRestart() => Interlocked.Increment(ref _selfRestarts);

        // A call that was abandoned (timed out) while the hardware call kept running.
        public static void OrphanedProbe() => Interlocked.Increment(ref _orphanedCalls);
        public static void OrphanedReaderStop() => Interlocked.Increment(ref _orphanedCalls);
        public static void OrphanedCapture() => Interlocked.Increment(ref _orphanedCalls);
        public static void OrphanedDispose() => Interlocked.Increment(ref _orphanedCalls);

        /// <summary>One line with every count, for log messages.</summary>
        public static string Snapshot()
            => $"[devices={LiveDevices} sessions={LiveSessions} previewReaders={LivePreviewReaders} " +
               $"orphaned={OrphanedCalls} probes={Volatile.Read(ref _probeRuns)} probeFailures={ProbeFailures} " +
               $"selfRestarts={SelfRestarts}]";
    }
}
