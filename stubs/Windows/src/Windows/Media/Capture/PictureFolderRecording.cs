// Part of the Windows SDK stand-in (no public counterpart): a video recording of the picture-folder
// webcam, which MediaCapture.StartRecordToStreamAsync starts and StopRecordAsync ends.
//
// The host's video encoder is the ffmpeg program on the PATH (Debian's ffmpeg package here). While
// the recording runs, the webcam's frames (its pictures in name order) are piped to ffmpeg at
// PictureFolderWebcam.FramesPerSecond, as many as the time that has passed asks for, so the clip
// lasts as long as the recording did. On stop, the H.264 MP4 that ffmpeg wrote is appended to the
// caller's stream. Without ffmpeg the host has no video encoder and recording fails to start.
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace Windows.Media.Capture;

internal sealed class PictureFolderRecording
{
    private readonly PictureFolderWebcam _webcam;
    private readonly InMemoryRandomAccessStream _target;
    private readonly string _file;
    private readonly Process _encoder;
    private readonly StringBuilder _encoderErrors = new();
    private readonly CancellationTokenSource _stop = new();
    private readonly Task _frames;

    private PictureFolderRecording(PictureFolderWebcam webcam, InMemoryRandomAccessStream target)
    {
        _webcam = webcam;
        _target = target;
        _file = Path.Combine(Path.GetTempPath(), "picture-folder-webcam-" + Guid.NewGuid().ToString("N") + ".mp4");
        var start = new ProcessStartInfo("ffmpeg")
        {
            RedirectStandardInput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        foreach (string argument in new[]
        {
            "-hide_banner", "-loglevel", "error", "-y",
            "-f", "rawvideo", "-pix_fmt", "bgra", "-video_size", webcam.Width + "x" + webcam.Height,
            "-framerate", PictureFolderWebcam.FramesPerSecond.ToString(), "-i", "pipe:0",
            "-vf", "scale=trunc(iw/2)*2:trunc(ih/2)*2", "-c:v", "libx264", "-preset", "veryfast",
            "-pix_fmt", "yuv420p", "-movflags", "+faststart", "-f", "mp4", _file,
        })
            start.ArgumentList.Add(argument);
        try
        {
            _encoder = Process.Start(start) ?? throw new Win32Exception();
        }
        catch (Win32Exception e)
        {
            throw new NotSupportedException("This host has no video encoder (ffmpeg is not on the PATH): recording is not available.", e);
        }
        _encoder.ErrorDataReceived += (_, line) => { lock (_encoderErrors) _encoderErrors.AppendLine(line.Data); };
        _encoder.BeginErrorReadLine();
        _frames = Task.Run(() => PipeFramesAsync(_stop.Token));
    }

    internal static PictureFolderRecording Start(PictureFolderWebcam webcam, InMemoryRandomAccessStream target) => new(webcam, target);

    /// <summary>Ends the recording and appends the encoded clip to the stream.</summary>
    internal async Task StopAsync()
    {
        _stop.Cancel();
        try
        {
            await _frames.ConfigureAwait(false);
            _encoder.StandardInput.Close();
            await _encoder.WaitForExitAsync().WaitAsync(TimeSpan.FromMinutes(1)).ConfigureAwait(false);
            if (_encoder.ExitCode != 0)
            {
                lock (_encoderErrors)
                    throw new IOException($"The video encoder failed ({_encoder.ExitCode}): {_encoderErrors.ToString().Trim()}");
            }
            byte[] clip = await File.ReadAllBytesAsync(_file).ConfigureAwait(false);
            _target.Memory.Write(clip);
        }
        finally
        {
            Abort();
        }
    }

    /// <summary>Drops the recording: the encoder ends and its file is removed.</summary>
    internal void Abort()
    {
        _stop.Cancel();
        try
        {
            if (!_encoder.HasExited) _encoder.Kill();
        }
        catch (InvalidOperationException)
        {
        }
        _encoder.Dispose();
        try
        {
            File.Delete(_file);
        }
        catch (IOException)
        {
        }
    }

    private async Task PipeFramesAsync(CancellationToken stop)
    {
        Stream input = _encoder.StandardInput.BaseStream;
        var clock = Stopwatch.StartNew();
        long written = 0;
        while (true)
        {
            // Frame n is due at n / FramesPerSecond seconds: the first at once, a late one at the next turn.
            long due = (long)(clock.Elapsed.TotalSeconds * PictureFolderWebcam.FramesPerSecond) + 1;
            for (; written < due; written++)
            {
                using SoftwareBitmap frame = _webcam.NextFrame();
                await input.WriteAsync(frame.Pixels, CancellationToken.None).ConfigureAwait(false);
            }
            if (stop.IsCancellationRequested) break;
            TimeSpan next = TimeSpan.FromSeconds((double)written / PictureFolderWebcam.FramesPerSecond) - clock.Elapsed;
            try
            {
                if (next > TimeSpan.Zero) await Task.Delay(next, stop).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
        await input.FlushAsync(CancellationToken.None).ConfigureAwait(false);
    }
}
