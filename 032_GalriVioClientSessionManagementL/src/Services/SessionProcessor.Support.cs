using GalriVio.Client.FileManagementLibrary.Helpers;
using GalriVio.Client.FileManagementLibrary.Models;
using GalriVio.Client.MediaTransformersBaseLibrary.Interfaces;
using GalriVio.Client.SettingsLibrary.Enums;
using GalriVio.SessionManagementLibrary.Core.Models.Dto;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace GalriVio.Client.SessionManagementLibrary.Services
{
    /// <summary>
    /// Members the other SessionProcessor pieces call: payment notice, job timing limits, the
    /// video output encode settings and temp-file cleanup.
    /// </summary>
    public partial class SessionProcessor : INotifyPropertyChanged
    {
        /// <summary>How long captured-and-ready jobs may stay never started before the watchdog abandons them.</summary>
        private static readonly TimeSpan NeverStartedJobTimeout = TimeSpan.FromMinutes(5);

        /// <summary>A job waiting in RequestSet this long is reported as stuck (the report says 60 s).</summary>
        private static readonly TimeSpan QueuedStuckThreshold = TimeSpan.FromSeconds(60);

        /// <summary>The stuck-queue watch stops after this long even with unfinished jobs.</summary>
        private static readonly TimeSpan QueuedStuckWatchMax = TimeSpan.FromMinutes(10);

        // Output encode settings, read from the settings before each video render.
        private string codec = "h264";
        private int crf = 23;
        private string preset = "veryfast";

        /// <summary>
        /// Called by the manager after the session's payment results changed; listeners waiting
        /// for payment run from PaymentStatusChanged.
        /// </summary>
        public void PaymentStatusUpdated(SessionPaymentResults paymentResults)
        {
            PaymentStatusChanged?.Invoke(this, paymentResults);
        }

        /// <summary>
        /// True while the transformer still has a job with its request set that has not been
        /// started; the first preview then waits for it.
        /// </summary>
        private bool CanStartLoadingPreviewJobs(ISessionMediaTransformer transformer)
        {
            lock (_jobRunLock)
            {
                return JobsOf(transformer.Key).Any(j => j.ProcessStatus == ProcessLocalResultStatus.RequestSet && !_startedJobs.Contains(j));
            }
        }

        /// <summary>
        /// Encodes the render to a new .mp4 with the current codec, crf and preset. Returns null
        /// when the encode fails or gives no readable file.
        /// </summary>
        private MediaData? fd(string inputPath, bool mute)
        {
            var outputPath = Path.Combine(_videoService.Repository.LocalStoragePath, Guid.NewGuid().ToString("N") + ".mp4");
            CountRenderPass();
            var result = _videoService.Optimize(inputPath, outputPath, crf, preset, true, codec, mute);
            if (result == null || !result.Success || string.IsNullOrEmpty(result.FilePath) || _videoService.IsVirtualPath(result.FilePath))
            {
                TryDeleteVideoTemp(outputPath);
                return null;
            }
            TrackRenderTempFile(result.FilePath);
            return result;
        }

        /// <summary>Deletes a temp video left by a failed step; errors are ignored.</summary>
        private static void TryDeleteVideoTemp(string path)
        {
            try { if (!string.IsNullOrEmpty(path) && FileHelper.Exists(path)) FileHelper.Delete(path); }
            catch { }
        }
    }
}
