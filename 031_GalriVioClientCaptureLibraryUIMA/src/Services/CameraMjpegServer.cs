using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Services
{
    /// <summary>
    /// Lightweight HTTP server that serves the latest camera live-view JPEG frame to an
    /// &lt;img src="http://127.0.0.1:{port}/latest"&gt; element in the MAUI BlazorWebView.
    ///
    /// Design: push-based, low-latency.
    /// - Each JPEG frame is pushed here via <see cref="PushFrame(byte[], int)"/>.
    /// - The server holds ONE latest-frame slot. A browser connection parks a
    ///   TaskCompletionSource; the next push completes it and that connection serves the
    ///   frame. No polling timer.
    /// </summary>
    public sealed class CameraMjpegServer : IDisposable
    {
        #region Private Fields

        private HttpListener? _listener;
        private CancellationTokenSource? _cts;
        private byte[]? _currentFrame;
        private int _currentFrameLength;
        private readonly object _frameLock = new();

        // Frame notification: pushers create a fresh TCS, swap it in, and complete the
        // previous one. Each served frame carries a monotonic sequence id.
        // RunContinuationsAsynchronously keeps continuations off the pushing thread.
        private TaskCompletionSource<bool> _frameSignal = NewFrameSignal();
        private long _frameSeq;
        private const int LongPollTimeoutMs = 1_000;

        private static TaskCompletionSource<bool> NewFrameSignal() =>
            new(TaskCreationOptions.RunContinuationsAsynchronously);

        // Metrics
        private int _requestCount;
        private int _servedCount;
        private long _lastMetricsTick = Stopwatch.GetTimestamp();

        private bool _disposed;
        #endregion

        #region Public Properties

        public int Port { get; private set; }

        /// <summary>
        /// URL the frontend IMG tag should point to.
        /// </summary>
        public string StreamUrl => $"http://127.0.0.1:{Port}/latest";

        #endregion

        #region Public Methods

        public void Start()
        {
            // Start() does nothing while a listener is running.
            if (_listener != null)
                return;

            // Binding a probe to port 0 lets the OS pick a free loopback port, which HttpListener
            // then claims.
            Port = FindAvailablePort();
            _cts = new CancellationTokenSource();
            _listener = new HttpListener();
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");

            try
            {
                _listener.Start();
                _ = AcceptClientsAsync(_cts.Token);
            }
            catch (Exception)
            {
                // Clearing the listener lets a later Start() try again.
                _listener = null;
            }
        }

        /// <summary>
        /// Push a new JPEG frame into the server; any connections waiting for frames serve it immediately.
        /// </summary>
        public void PushFrame(byte[] jpeg)
        {
            PushFrame(jpeg, jpeg.Length);
        }

        /// <summary>
        /// Push a frame from a buffer holding <paramref name="length"/> valid bytes.
        /// </summary>
        public void PushFrame(byte[] buffer, int length)
        {
            TaskCompletionSource<bool> signal;
            lock (_frameLock)
            {
                // The array is kept by reference, not copied, so the caller must not overwrite it
                // while it can still be served. Length must not exceed buffer.Length.
                _currentFrame = buffer;
                _currentFrameLength = length;
                _frameSeq++;
                // Swap in a fresh signal before completing the old one, so waiters that wake and
                // re-read see this frame and later requests park on the new signal.
                signal = _frameSignal;
                _frameSignal = NewFrameSignal();
            }
            // Completed outside the lock to keep the critical section short. The result is ignored
            // by waiters; only completion matters.
            signal.TrySetResult(true);
        }

        public void Stop()
        {
            _cts?.Cancel();

            try
            {
                _listener?.Stop();
            }
            catch
            {
            }

            try
            {
                _listener?.Close();
            }
            catch
            {
            }

            _listener = null;
            _cts?.Dispose();
            _cts = null;

            TaskCompletionSource<bool> signal;
            lock (_frameLock)
            {
                _currentFrame = null!;
                signal = _frameSignal;
                _frameSignal = NewFrameSignal();
            }
            // Waking parked requests with false makes them re-read a null frame and answer 204
            // instead of waiting out the timeout.
            signal.TrySetResult(false);
        }

        #endregion

        #region Private Methods

        private async Task AcceptClientsAsync(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested && _listener != null)
            {
                try
                {
                    HttpListenerContext context = await _listener.GetContextAsync().ConfigureAwait(false);
                    // Not awaited, so a parked long-poll never blocks accepting the next
                    // connection.
                    _ = HandleRequest(context);
                }
                catch (ObjectDisposedException)
                {
                    // Stop() disposes or stops the listener, which ends the accept loop here.
                    // Other errors keep it accepting.
                    break;
                }
                catch (HttpListenerException)
                {
                    break;
                }
                catch (Exception)
                {
                }
            }
        }

        private async Task HandleRequest(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;

            try
            {
                // Only the web view's pages may read frames: its app origin (https://0.0.0.0 or
                // https://0.0.0.1) or a page served on loopback.
                string? origin = context.Request.Headers["Origin"];
                if (Uri.TryCreate(origin, UriKind.Absolute, out Uri? originUri) &&
                    (originUri.IsLoopback || originUri.Host is "0.0.0.0" or "0.0.0.1"))
                {
                    response.Headers.Add("Access-Control-Allow-Origin", origin);
                    // Without this, cross-origin script in the web view could not read the sequence
                    // header needed for the next '?after='.
                    response.Headers.Add("Access-Control-Expose-Headers", "X-Frame-Seq");
                }

                // Optional '?after=<seq>' lets the client park the connection until a frame
                // newer than seq arrives (long-poll). Without it, we serve the current frame
                // immediately.
                long afterSeq = long.TryParse(
                    context.Request.QueryString["after"],
                    NumberStyles.None,
                    CultureInfo.InvariantCulture,
                    out long parsed) ? parsed : -1L;

                Task<bool>? newFrame = null;
                byte[]? jpeg;
                int jpegLength;
                long seq;

                lock (_frameLock)
                {
                    jpeg = _currentFrame;
                    jpegLength = _currentFrameLength;
                    seq = _frameSeq;

                    // A client that sends the current sequence id waits for the next frame. A
                    // client that is behind, or that sends no id, is served at once. A missing,
                    // signed or non-numeric 'after' parses to -1, which never parks.
                    if (afterSeq >= 0 && seq == afterSeq)
                        newFrame = _frameSignal.Task;
                }

                Interlocked.Increment(ref _requestCount);

                if (newFrame != null)
                {
                    // Wait for the next frame (bounded: never hang a connection forever —
                    // browsers would otherwise saturate the loopback connection pool)
                    Task delayTask = Task.Delay(LongPollTimeoutMs);
                    Task winner = await Task.WhenAny(newFrame, delayTask).ConfigureAwait(false);
                    if (winner != newFrame)
                    {
                        // Timed out while no new frame arrived: tell the
                        // client to re-poll rather than holding the connection open
                        response.StatusCode = (int)HttpStatusCode.NoContent;
                        response.Close();
                        return;
                    }

                    // Re-read under the lock because several pushes may land before this
                    // continuation runs. The newest frame is served, so X-Frame-Seq can jump by
                    // more than one.
                    lock (_frameLock)
                    {
                        jpeg = _currentFrame;
                        jpegLength = _currentFrameLength;
                        seq = _frameSeq;
                    }
                }

                // No frame pushed yet, or a zero-length push, yields 204 rather than an empty
                // image.
                if (jpeg == null || jpegLength == 0)
                {
                    response.StatusCode = (int)HttpStatusCode.NoContent;
                    response.Close();
                    return;
                }

                response.ContentType = "image/jpeg";
                response.ContentLength64 = jpegLength;
                response.Headers.Add("Cache-Control", "no-cache, no-store");
                response.Headers.Add("X-Frame-Seq", seq.ToString(CultureInfo.InvariantCulture));

                // Only the first jpegLength bytes are sent, since the buffer may be larger.
                await response.OutputStream.WriteAsync(jpeg, 0, jpegLength).ConfigureAwait(false);
                response.Close();

                // Served-rate bookkeeping every 60 served frames.
                if (Interlocked.Increment(ref _servedCount) % 60 == 0)
                {
                    long nowTick = Stopwatch.GetTimestamp();
                    _ = (double)(nowTick - _lastMetricsTick) / Stopwatch.Frequency;
                    _lastMetricsTick = nowTick;
                    Interlocked.Exchange(ref _requestCount, 0);
                }
            }
            catch (Exception)
            {
                try { response.Close(); }
                catch { }
            }
        }

        private static int FindAvailablePort()
        {
            using TcpListener probe = new(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        #endregion

        #region IDisposable Support

        public void Dispose()
        {
            // Stop() runs at most once through Dispose.
            if (_disposed)
                return;

            _disposed = true;
            Stop();
        }

        #endregion
    }
}
