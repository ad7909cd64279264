/*
 * Drives a GoPro camera through a GoProController for photo capture, start/stop video and timed
 * recording, and returns each captured file as bytes. Each capture method holds the base class's
 * _gate semaphore, marks _captureBusy and pauses the controller keep-alive for the length of the
 * operation, then undoes all three in finally blocks. After the shutter,
 * DownloadCapturedFileWithRecoveryAsync asks the controller for the newest file of the expected
 * kind and tries a bounded download. If that fails, it opens a diagnostic dialog while
 * RunBackgroundDownloadLoopAsync keeps downloading. Controller events wired in the constructor
 * show dialogs, log, or copy the connection state into the base class.
 */
using GalriVio.Client.CaptureLibrary.Enums;
using GalriVio.Client.CaptureLibrary.GoProLibrary.Models;
using GalriVio.Client.CaptureLibrary.GoProLibrary.Services;
using GalriVio.Client.CaptureLibrary.Interfaces;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Enums;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Helpers;
using GalriVio.Client.CaptureLibrary.UI.MAUI.Interfaces;
using GalriVio.Client.CommonLibrary.Helpers;
using GalriVio.Client.CommonLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.Interfaces;
using GalriVio.Client.FileManagementLibrary.UI.MAUI.Services;
using GalriVio.Client.ImageProcessorLibrary.Services;
using GalriVio.Client.SettingsLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Interfaces;
using GalriVio.Client.VideoProcessorLibrary.Models;
using GalriVio.Client.VideoProcessorLibrary.Services;
using CommunityToolkit.Maui.Core.Extensions;
using GalriVio.CaptureLibrary.Core.Models;
using GalriVio.CaptureLibrary.Core.Models.Dto;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using OpenCvSharp;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http.Json;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services.GoPro
{
    /// <summary>
    /// Bound to the single controller passed in at construction. Mode switches, keep-alive and
    /// downloads all go through that controller.
    /// </summary>
    internal class GoProCaptureDevice : GoProCaptureDeviceBase
    {
        private bool isWaitVideo;
        private bool isWaitPhoto;
        private string waitingPhotoPath;
        private string waitingVideoPath;
        private string CaptureFileFolder;

        private readonly ImageProcessorLocalService _imageService;
        private readonly FilePickerService _filePickerService;
        private readonly IUserDialogNotifier _userDialogNotifier;
        private readonly IGoProDiagnosticDialog _diagnosticDialog;
        private readonly GalriVio.Client.FileManagementLibrary.Interfaces.IFileSaveService _fileSaveService;
        /// <summary>
        /// Used only in TakePhotoAsync, as the number of seconds WaitForCaptureReadyAsync may wait.
        /// The video stop path does not wait on it.
        /// </summary>
        private const int VideoReadyTimeoutSeconds = 20;

        // 3-attempt silent retry within the same shutter cycle. On success the modal
        // never appears. On exhaust we open the diagnostic dialog.
        private const int SilentDownloadAttempts = 3;

        private IVideoProcessorService _videoProcessorService;

        private const int WatchdogIntervalSeconds = 5;
        private const int StreamKeepAliveIntervalSeconds = 8;
        private long _previewFrameCount;

        private readonly GoProController _goPro;

        // Name of the last file fetched from the camera; used to name the saved video.
        private string _lastDownloadedFileName;

        /// <summary>
        /// Only the device info and the controller come in as parameters; every other service is
        /// resolved through ServiceHelper. The event subscriptions made here keep this instance
        /// reachable from the controller.
        /// </summary>
        public GoProCaptureDevice(
            GalriVio.CaptureLibrary.Core.Models.CaptureDeviceInfo id,
            GoProController goProController) : base(id)
        {
            _goPro = goProController;
            _imageService = ServiceHelper.GetService<ImageProcessorLocalService>();
            _filePickerService = ServiceHelper.GetService<FilePickerService>();
            _fileSaveService = ServiceHelper.GetService<IFileSaveService>();
            _userDialogNotifier = ServiceHelper.GetService<IUserDialogNotifier>();
            _diagnosticDialog = ServiceHelper.GetService<IGoProDiagnosticDialog>();


            // The Captured subfolder of the storage path is created if it is missing. The capture
            // methods below write videos to the MAUI cache directory instead.
            CaptureFileFolder = Path.Combine(_fileSaveService.FileStoragePath, "Captured");
            if (!Directory.Exists(CaptureFileFolder))
                Directory.CreateDirectory(CaptureFileFolder);

            // Of these handlers, only OnConnectionStateChanged changes device state. The others
            // log or show dialogs.
            _goPro.GoProReady += OnGoProReady;
            _goPro.ConnectionFailed += OnConnectionFailed;
            _goPro.ConnectionLost += OnConnectionLost;
            _goPro.ConnectionRestored += OnConnectionRestored;
            _goPro.ConnectionStateChanged += OnConnectionStateChanged;
        }

        // GoPro needs an explicit mode switch on the camera before the photo or
        // video shutter is issued.
        protected override async Task<bool> PlatformChangeModeAsync(bool isVideo)
        {
            // The controller result is not checked, so success is reported whenever the call does
            // not throw.
            await _goPro.ChangeMode(isVideo);
            return true;
        }

        // Pause/Resume gate the controller's keep-alive so it doesn't compete
        // with the shutter request.
        protected override void PauseKeepAlive() => _goPro.PauseKeepAlive();

        protected override void ResumeKeepAlive() => _goPro.ResumeKeepAlive();

        /// <summary>
        /// Runs one at a time with the video methods through _gate. The gate wait honours ct, but
        /// after that ct reaches only the download step, so cancelling does not stop the shutter or
        /// the ready-wait. The photo comes back only as Payload, with SavedPath null;
        /// StopVideoAsync also writes its bytes to a file.
        /// </summary>
        public override async Task<CaptureResult> TakePhotoAsync(PhotoCaptureOptions options = null, CancellationToken ct = default)
        {
            await _gate.WaitAsync(ct).ConfigureAwait(false);
            _captureBusy = true;
            PauseKeepAlive();
            // Supplies the T+ millisecond offsets in each log line. It is also passed to the
            // download helper so its logs share the same timeline.
            var sw = Stopwatch.StartNew();
            Log($"[GoProCapture] [Photo] T+0 captureBusy=true, pausing keep-alive");

            try
            {
                // TakePhotoAsync fires the shutter; WaitForCaptureReadyAsync waits
                // (up to 20 s) until the camera reports the file ready for download.
                await _goPro.TakePhotoAsync();
                Log($"[GoProCapture] [Photo] T+{sw.ElapsedMilliseconds} shutter sent — waiting until ready");

                await _goPro.WaitForCaptureReadyAsync(VideoReadyTimeoutSeconds);
                Log($"[GoProCapture] [Photo] T+{sw.ElapsedMilliseconds} capture ready, starting download");

                // Download with 3-attempt silent retry, then modal-adaptive recovery.
                var photoBytes = await DownloadCapturedFileWithRecoveryAsync(CaptureMode.Photo, sw, ct)
                    .ConfigureAwait(false);

                // Null stands for several outcomes: no matching file, all downloads failed, the
                // operator pressed Skip, or ct was cancelled. All of them become the same failure
                // result.
                if (photoBytes == null)
                {
                    Log($"[GoProCapture] [Photo] T+{sw.ElapsedMilliseconds} download FAILED / SKIPPED — returning failure");
                    return FailResult(CaptureMode.Photo, "GoPro DownloadMedia byte is null");
                }

                // Kilobytes are logged by integer division, so 1,500,000 bytes logs as 1464KB.
                Log($"[GoProCapture] [Photo] T+{sw.ElapsedMilliseconds} download OK — {photoBytes.Length / 1024}KB");

                return new CaptureResult(
                    Success: true,
                    ResultCode: CaptureResultCode.Success,
                    DeviceInfo: _id,
                    Mode: CaptureMode.Photo,
                    SavedPath: null,
                    Payload: photoBytes,
                    TakenAt: DateTimeOffset.Now,
                    ErrorMessage: "");
            }
            finally
            {
                // Because this runs in finally, an exception from the shutter, the ready-wait or
                // the download still resumes keep-alive, clears _captureBusy and releases the
                // gate.
                ResumeKeepAlive();
                _captureBusy = false;
                Log($"[GoProCapture] [Photo] T+{sw.ElapsedMilliseconds} TakePhoto complete — captureBusy=false");
                _gate.Release();
            }
        }

        /// <summary>
        /// Returns quietly if a recording is already flagged. The flags are set before the shutter
        /// call and rolled back in the catch if the controller throws. Otherwise _captureBusy stays
        /// true until StopVideoAsync or RecordVideoAsync clears it. Keep-alive is not paused here,
        /// only around stopping and downloading.
        /// </summary>
        public override async Task StartVideoAsync(VideoCaptureOptions options, CancellationToken ct = default)
        {
            await _gate.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                if (_recording)
                    return;

                _captureBusy = true;
                _captureStatusReady = false;
                waitingVideoPath = null!;
                isWaitVideo = true;
                _recording = true;
                Log("[GoProCapture] StartVideo — captureBusy=true");
                try
                {
                    await _goPro.StartVideoAsync();
                }
                catch
                {
                    _recording = false;
                    isWaitVideo = false;
                    _captureBusy = false;
                    throw;
                }
            }
            finally { _gate.Release(); }
        }

        /// <summary>
        /// The InvalidOperationException for a missing recording is thrown inside the try, so the
        /// finally still resumes keep-alive, clears _captureBusy and releases the gate.
        /// </summary>
        public override async Task<CaptureResult> StopVideoAsync(CancellationToken ct = default)
        {
            await _gate.WaitAsync(ct).ConfigureAwait(false);
            PauseKeepAlive();
            var sw = Stopwatch.StartNew();
            try
            {
                Log("[GoProCapture] [Video] T+0 StopVideo — sending shutter stop");
                if (!_recording || _goPro == null)
                    throw new InvalidOperationException("No active video recording.");

                await _goPro.StopVideoAsync();
                // Cleared right after the stop shutter succeeds and before the download, so a
                // failed download still leaves the device able to start a new recording.
                _recording = false;
                Log($"[GoProCapture] [Video] T+{sw.ElapsedMilliseconds} shutter stop OK, starting download");

                // 3-attempt silent retry, then modal-adaptive recovery on exhaust.
                var bytes = await DownloadCapturedFileWithRecoveryAsync(CaptureMode.Video, sw, ct)
                    .ConfigureAwait(false);

                if (bytes == null)
                {
                    Log($"[GoProCapture] [Video] T+{sw.ElapsedMilliseconds} download FAILED / SKIPPED — returning failure");
                    return FailResult(CaptureMode.Video, "GoPro DownloadMedia byte is null");
                }

                // Use the original camera filename's extension when available.
                var ext = Path.GetExtension(_lastDownloadedFileName ?? ".mp4");
                var videoFilename = string.IsNullOrEmpty(_lastDownloadedFileName)
                    ? $"video_{DateTime.Now:yyyy_MM_dd_HH_mm_ss_ffffff}{ext}"
                    : _lastDownloadedFileName;
                // WriteAllBytesAsync overwrites any existing cache file with the same name, for
                // example a camera name that was reused.
                var outputPath = Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, videoFilename);
                await File.WriteAllBytesAsync(outputPath, bytes, ct).ConfigureAwait(false);

                Log($"[GoProCapture] [Video] T+{sw.ElapsedMilliseconds} download OK — {bytes.Length / 1024}KB → {outputPath}");

                return new CaptureResult(
                    Success: true,
                    ResultCode: CaptureResultCode.Success,
                    DeviceInfo: _id,
                    Mode: CaptureMode.Video,
                    SavedPath: outputPath,
                    Payload: bytes,
                    TakenAt: DateTimeOffset.Now,
                    ErrorMessage: "");
            }
            finally
            {
                ResumeKeepAlive();
                _captureBusy = false;
                Log($"[GoProCapture] [Video] T+{sw.ElapsedMilliseconds} StopVideo complete — captureBusy=false");
                _gate.Release();
            }
        }

        /// <summary>
        /// Runs start, wait, stop in order. The wait is the smaller of options.MaxDuration and
        /// videoTime; for example, MaxDuration 30 s with videoTime 60 s records about 30 s, and
        /// without MaxDuration it records videoTime. Start and stop each take and release _gate on
        /// their own, so other gated calls can run during the delay.
        /// </summary>
        public override async Task<CaptureResult> RecordVideoAsync(
            VideoCaptureOptions options,
            TimeSpan videoTime,
            CancellationToken ct = default)
        {
            try
            {
                await StartVideoAsync(options, ct);
                TimeSpan duration = options?.MaxDuration is TimeSpan maxDuration && maxDuration < videoTime
                    ? maxDuration
                    : videoTime;
                await Task.Delay(duration, ct);
                return await StopVideoAsync(ct);
            }
            catch (TaskCanceledException)
            {
                // The stop is tried with no token so the camera is not left recording after a
                // cancel, and any error from it is swallowed. The flags are then cleared directly
                // in case that stop threw before reaching them.
                try { await StopVideoAsync(CancellationToken.None); } catch { }
                _recording = false;
                _captureBusy = false;
                return CaptureResult.CanceledByUser(_id);
            }
            catch (Exception ex)
            {
                // Any other failure is turned into an UnknownError result carrying the exception
                // message, rather than being rethrown to the caller.
                _captureBusy = false;
                return new CaptureResult(
                    Success: false,
                    ResultCode: CaptureResultCode.UnknownError,
                    DeviceInfo: _id,
                    Mode: CaptureMode.Video,
                    SavedPath: null,
                    Payload: null,
                    TakenAt: DateTimeOffset.Now,
                    ErrorMessage: ex.Message);
            }
        }

        // ─────────── 3-attempt silent + modal-adaptive retry ──────────

        /// <summary>
        /// Download recovery. 3 silent attempts inside the same shutter cycle (no
        /// waiting on a modal). On exhaust: opens the GoPro diagnostic dialog and keeps
        /// retrying in the background until it succeeds or the operator chooses
        /// Retry / ForceReconnect / Skip.
        /// </summary>
        private async Task<byte[]> DownloadCapturedFileWithRecoveryAsync(
            CaptureMode mode,
            Stopwatch sw,
            CancellationToken ct)
        {
            // Works in two phases. First it finds the newest matching file and tries a bounded
            // download. If that yields nothing and ct is not cancelled, it shows the diagnostic
            // dialog and races a background download against the operator's choices. It returns
            // null for no file, Skip, a background loop that ends empty, or cancellation. An
            // exception in the dialog loop is rethrown with its original stack after cleanup.
            Log($"[GoProCapture] [Recovery] T+{sw.ElapsedMilliseconds} GetLastFile (3 attempts)...");
            // Mode-typed validator so the controller only accepts a file of the expected kind.
            Func<string, bool> validator = mode == CaptureMode.Video
                ? GoProHttpHelper.IsVideoFileName
                : GoProHttpHelper.IsPhotoFileName;

            (string folder, string filename) target = await _goPro
                .GetLastFileAsync(
                    SilentDownloadAttempts,
                    ct,
                    validator,
                    GoProHttpHelper.IsGoProFolder)
                .ConfigureAwait(false);

            // An empty folder or file name means the controller found no matching file within its
            // attempts, so no download is tried.
            if (string.IsNullOrEmpty(target.folder) || string.IsNullOrEmpty(target.filename))
            {
                Log($"[GoProCapture] [Recovery] T+{sw.ElapsedMilliseconds} GetLastFile returned null after {SilentDownloadAttempts} attempts");
                return null;
            }

            Log($"[GoProCapture] [Recovery] T+{sw.ElapsedMilliseconds} target = {target.folder}/{target.filename}");
            // Stored before any download, so StopVideoAsync names the video after this target even
            // when the bytes later come from the dialog recovery path.
            _lastDownloadedFileName = target.filename;

            // 3-attempt silent retry inside the controller.
            Log($"[GoProCapture] [Recovery] T+{sw.ElapsedMilliseconds} silent download attempts (max {SilentDownloadAttempts})...");
            var bytes = await _goPro.DownloadMediaAsync(target.folder, target.filename, progress: null, maxAttempts: SilentDownloadAttempts, ct: ct)
                .ConfigureAwait(false);
            if (bytes != null)
            {
                Log($"[GoProCapture] [Recovery] T+{sw.ElapsedMilliseconds} silent attempts SUCCEEDED — {bytes.Length / 1024}KB");
                return bytes; // operator never saw a modal
            }
            // After a cancellation the method returns null without ever opening the dialog.
            if (ct.IsCancellationRequested)
                return null;

            // Silent retries exhausted → escalate to modal recovery flow.
            if (_diagnosticDialog == null)
            {
                Log($"[GoProCapture] [Recovery] T+{sw.ElapsedMilliseconds} no diagnostic dialog service — giving up");
                return null;
            }

            Log($"[GoProCapture] [Recovery] T+{sw.ElapsedMilliseconds} opening diagnostic modal + starting background retry loop");

            var context = new GoProDiagnosticContext
            {
                Mode = mode,
                Reason = $"DownloadMedia null after silent retries",
                InitialAttempts = SilentDownloadAttempts
            };

            // The same handle serves the operator-action wait, the background progress reports,
            // CloseWithSuccess and the final DisposeAsync.
            IGoProDiagnosticHandle handle = _diagnosticDialog.Show(context);

            byte[] result = null;
            Exception bgException = null;
            try
            {
                // Linked CTS: cancel BG when modal closes (e.g. operator Skip) OR
                // when outer ct fires (capture cancelled). Without this the BG
                // task keeps touching camera state after the dialog is gone.
                CancellationTokenSource bgCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                // The background task starts before the first action wait, so downloading goes on
                // while the dialog is on screen.
                Task<byte[]> backgroundTask = RunBackgroundDownloadLoopAsync(handle, target.folder, target.filename, bgCts.Token);

                try
                {
                    // Each round waits for whichever finishes first, the background download or
                    // the operator's action. Any action other than AutoSucceeded or Skip cancels
                    // the current download and starts a new round.
                    while (true)
                    {
                        if (ct.IsCancellationRequested)
                        {
                            result = null;
                            break;
                        }

                        // This wait uses the background token, so cancelling bgCts also ends a
                        // pending action wait.
                        Task<GoProDiagnosticAction> actionTask = handle.WaitForUserActionAsync(bgCts.Token);
                        Task firstDone = await Task.WhenAny(backgroundTask, actionTask).ConfigureAwait(false);

                        if (firstDone == backgroundTask)
                        {
                            // BG won — bytes obtained (or null if BG ran out).
                            try { result = await backgroundTask.ConfigureAwait(false); }
                            catch (OperationCanceledException) { }
                            if (result != null)
                            {
                                Log($"[GoProCapture] [Recovery] T+{sw.ElapsedMilliseconds} background retry SUCCEEDED — {result.Length / 1024}KB");
                                handle.CloseWithSuccess();
                                break;
                            }
                            // BG ended without bytes — give up.
                            Log($"[GoProCapture] [Recovery] T+{sw.ElapsedMilliseconds} background loop ended without bytes");
                            result = null;
                            break;
                        }

                        GoProDiagnosticAction action = await actionTask.ConfigureAwait(false);
                        Log($"[GoProCapture] [Recovery] T+{sw.ElapsedMilliseconds} operator action = {action}");

                        // AutoSucceeded comes from the dialog, but the bytes are still taken from
                        // the background task; any exception there turns the result into null.
                        if (action == GoProDiagnosticAction.AutoSucceeded)
                        {
                            // Wait for the in-flight BG download to finish and take its bytes.
                            try { result = await backgroundTask.ConfigureAwait(false); }
                            catch { result = null; }
                            break;
                        }
                        if (action == GoProDiagnosticAction.Skip)
                        {
                            Log($"[GoProCapture] [Recovery] T+{sw.ElapsedMilliseconds} Skip — cancelling background");
                            bgCts.Cancel();
                            try { await backgroundTask.ConfigureAwait(false); } catch { }
                            result = null;
                            break;
                        }
                        // Retry / ForceReconnect both:
                        // 1) cancel current background
                        bgCts.Cancel();
                        // Awaiting the cancelled task makes sure the old loop has stopped before a
                        // reconnect or a new loop touches the camera.
                        try { await backgroundTask.ConfigureAwait(false); } catch { }
                        bgCts.Dispose();

                        // 2) For ForceReconnect, reconnect first.
                        if (action == GoProDiagnosticAction.ForceReconnect)
                        {
                            Log($"[GoProCapture] [Recovery] T+{sw.ElapsedMilliseconds} ForceReconnect — calling controller (45s budget)");
                            // The reconnect result is only logged. A new download round starts
                            // whether or not the reconnect succeeded.
                            bool reconOk = await _goPro.ForceReconnectAsync(ct).ConfigureAwait(false);
                            Log($"[GoProCapture] [Recovery] T+{sw.ElapsedMilliseconds} ForceReconnect result = {reconOk}");
                        }

                        // 3) Spawn fresh background loop with a fresh CTS for the next round.
                        bgCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
                        backgroundTask = RunBackgroundDownloadLoopAsync(handle, target.folder, target.filename, bgCts.Token);
                    }
                }
                catch (Exception ex)
                {
                    // Kept here instead of thrown at once so the finally below can stop and await
                    // the background task first.
                    bgException = ex;
                }
                finally
                {
                    // Runs on every exit from the loop, so the background download is cancelled
                    // and awaited before the handle is disposed.
                    bgCts.Cancel();
                    try { await backgroundTask.ConfigureAwait(false); } catch { }
                    bgCts.Dispose();
                }

                // ExceptionDispatchInfo rethrows the captured exception with its original stack
                // trace.
                if (bgException != null) ExceptionDispatchInfo.Capture(bgException).Throw();
            }
            finally
            {
                if (handle != null) await handle.DisposeAsync().ConfigureAwait(false);
            }

            return result;
        }

        private async Task<byte[]> RunBackgroundDownloadLoopAsync(
            IGoProDiagnosticHandle handle,
            string folder,
            string filename,
            CancellationToken ct)
        {
            // Each attempt is reported to the dialog as its attempt number, a success flag, a
            // message of OK or the error text (fail when the error is null), and the elapsed
            // milliseconds. Progress<T> runs this callback on the synchronization context captured
            // when it was created, if there is one.
            var progress = new Progress<GoProController.DownloadAttempt>(a =>
                handle.ReportAttempt(a.AttemptNumber, a.Success, a.Success ? "OK" : (a.Error ?? "fail"), a.ElapsedMs));

            // maxAttempts 0 is passed here, unlike the bounded silent phase; the caller ends this
            // loop by cancelling ct.
            return await _goPro.DownloadMediaAsync(folder, filename, progress, maxAttempts: 0, ct: ct)
                .ConfigureAwait(false);
        }


        /// <summary>
        /// Does nothing for this device; RunStreamAsync is also empty.
        /// </summary>
        public override void Start() { }

        /// <summary>
        /// Sends no stop shutter and does not take _gate. While recording it only disconnects the
        /// controller and clears the flag. Live view is stopped in every case.
        /// </summary>
        public override void Stop()
        {
            if (_recording)
            {
                _goPro?.Disconnect();
                _recording = false;
            }
            ForceStopLiveView();
        }

        /// <summary>
        /// Live view is stopped before waiting on the gate, so that happens even while a capture
        /// holds it. Then, under the gate, an active recording is stopped and the controller
        /// disconnected. When nothing is recording, the controller stays connected.
        /// </summary>
        public override async ValueTask DisposeAsync()
        {
            ForceStopLiveView();
            await _gate.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_recording && _goPro != null)
                {
                    await _goPro.StopVideoAsync();
                    _goPro.Disconnect();
                    _recording = false;
                }
            }
            finally { _gate.Release(); }

            GC.SuppressFinalize(this);
        }

        protected override async Task RunStreamAsync(CancellationToken ct)
        {
            await Task.CompletedTask;
        }

        ///////////////////////////////////GoPro Events/////////////////////////////////////

        private void OnGoProReady(object sender, string msg)
        {
            // The dialog task is not awaited, so the handler returns before the user dismisses the
            // dialog. OnConnectionFailed and OnConnectionRestored work the same way.
            _userDialogNotifier.ShowDialogMessageAsync(
                UserDialogNotifierType.Success,
            "GoPro connected: " + msg,
            "GoPro Connected!",
            primaryButtonText: "OK");
        }

        private void OnConnectionFailed(object sender, string msg)
        {
            _userDialogNotifier.ShowDialogMessageAsync(
                UserDialogNotifierType.Error,
                "GoPro connection failed: " + msg,
                "GoPro Connection Failed",
                primaryButtonText: "OK");
        }

        private void OnConnectionLost(object sender, string msg)
        {
            Log("[GoProCapture] [Connection] LOST — " + msg);
            // No recovery here; the controller runs its own reconnect cycle.
        }

        /// <summary>
        /// Logs first, then shows the success dialog without awaiting it.
        /// </summary>
        private void OnConnectionRestored(object sender, string msg)
        {
            Log("[GoProCapture] [Connection] RESTORED — " + msg);
            _userDialogNotifier.ShowDialogMessageAsync(
                UserDialogNotifierType.Success,
                "GoPro bağlantısı geri geldi!",
                "GoPro Connected",
                primaryButtonText: "OK");
            // OnConnectionStateChanged (also fired by controller) tracks
            // _deviceConnectionState already; no per-event mutation needed here.
        }

        // Mirror the controller's connection state into the base facade's
        // _deviceConnectionState and log the transition.
        private void OnConnectionStateChanged(object sender, GoProConnectionState state)
        {
            // Overwritten and logged on every event with no comparison, so repeated identical
            // states are logged each time.
            _deviceConnectionState = state;
            Log($"[GoProCapture] [Connection] state → {state}");
        }
    }
}
