using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace GalriVio.Client.CaptureLibrary.UI.MAUI.Controls;

/// <summary>
/// Self-contained live-view surface for a capture device. Drop it into any MAUI XAML page,
/// call <see cref="UpdateFrame"/> from your device's frame thread (or wherever frames arrive),
/// and call <see cref="Start"/> once to begin drawing at the requested frame rate.
///
/// Setting Image.Source on every tick rewrites the source whether or not the bytes changed.
/// This view rebuilds the StreamImageSource only when a new frame buffer has arrived, and lets
/// the consumer cap the draw rate independently of their capture loop's pace.
/// </summary>
public sealed class LivePreviewView : ContentView, IDisposable
{
    private readonly Image _image;
    private readonly IDispatcherTimer _timer;
    private readonly EventHandler _tickHandler;

    /// <summary>
    /// Latest frame queued by the device. The render loop snapshots this reference each tick;
    /// writers can replace it freely without a lock — we compare references and only rebuild
    /// when the snapshot has actually changed.
    /// </summary>
    private volatile byte[]? _pendingFrame;

    /// <summary>
    /// Reference kept so we can detect identical successive frames cheaply and skip the stream
    /// rebuild when nothing has changed.
    /// </summary>
    private byte[]? _lastShown;

    private bool _disposed;

    /// <summary>Preview target rate. Changes take effect on the next tick.</summary>
    public int TargetFps
    {
        get => (int)Math.Round(1000.0 / _timer.Interval.TotalMilliseconds);
        // Input is clamped to at least 1 fps and to at least 1 ms. Integer division means the
        // getter may not return the value that was set: 30 gives 33 ms, which reads back as 30,
        // but 60 gives 16 ms, which reads back as 62. Values of 0 or less become 1000 ms.
        set => _timer.Interval = TimeSpan.FromMilliseconds(Math.Max(1, 1000 / Math.Max(1, value)));
    }

    public LivePreviewView()
    {
        _image = new Image
        {
            Aspect = Aspect.AspectFit,
            BackgroundColor = Colors.Black,
        };
        Content = _image;

        // Ticks run on this view's dispatcher, so _lastShown and _image are only touched from that
        // thread.
        _timer = Dispatcher.CreateTimer();
        // The delegate is kept so Dispose can unsubscribe the same instance.
        _tickHandler = (_, _) => RenderIfNeeded();
        _timer.Tick += _tickHandler;
    }

    /// <summary>
    /// Starts the preview timer. Safe to call multiple times.
    /// </summary>
    public void Start()
    {
        if (!_timer.IsRunning)
            _timer.Start();
    }

    /// <summary>Stops the preview timer. Safe to call multiple times.</summary>
    public void Stop()
    {
        if (_timer.IsRunning)
            _timer.Stop();
    }

    /// <summary>
    /// Hand the view a JPEG buffer to display. The timer picks the latest one up on the next
    /// tick; back-to-back calls between ticks just overwrite the pending frame, so the consumer
    /// is free to feed frames as fast as the device produces them. The view keeps a reference to
    /// the last displayed buffer, so consumers that recycle buffers should not return them to a
    /// pool while the view is showing them.
    /// </summary>
    public void UpdateFrame(byte[] buffer) => _pendingFrame = buffer;

    private void RenderIfNeeded()
    {
        // Read the volatile field once so the check and the assignment below see the same buffer.
        var bytes = _pendingFrame;
        // This compares references, not contents. A new array with the same bytes still redraws,
        // and a reused array refilled in place is skipped.
        if (bytes is null || ReferenceEquals(bytes, _lastShown))
            return;
        _lastShown = bytes;

        // A fresh MemoryStream per render: reusing the same MemoryStream across renders would
        // return a stream whose Position has been advanced by the previous consumer. The byte[]
        // it wraps is not copied — only the wrapper allocates per render.
        var ms = new MemoryStream(bytes, writable: false);
        _image.Source = new StreamImageSource
        {
            Stream = _ => Task.FromResult<Stream>(ms),
        };
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _timer.Stop();
        _timer.Tick -= _tickHandler;
    }
}
