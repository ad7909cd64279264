/*
 * Makes the first process for a product key the owner of a named session mutex and a named pipe.
 * Later processes pass their command-line OAuth callback through the pipe and return false. The
 * owner runs a background loop that reads each forwarded URL, hands it to OAuthCallbackDispatcher
 * and raises its window. TryClaimOwnership sets the static mutex and names first, and
 * ReleaseOwnership, TryReacquireOwnership and CreateRestartHandler depend on them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Threading;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Diagnostics;
using Microsoft.Windows.AppLifecycle;
using WinRT.Interop;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services.OAuth;

/// <summary>
/// Tek-kopya kilidi ve named-pipe ile OAuth callback aktarımı: ikinci açılan kopya
/// komut satırındaki callback'i sahip kopyaya iletir ve kapanır.
/// </summary>
public static class SingleInstanceCallbackRelay
{
    /// <summary>
    /// Set by every TryClaimOwnership call, owned or not; null after ReleaseOwnership.
    /// </summary>
    private static Mutex? _mutex;
    /// <summary>
    /// Kept so TryReacquireOwnership can recreate the same mutex; empty means TryClaimOwnership
    /// never ran.
    /// </summary>
    private static string _mutexName = "";
    private static string _pipeName = "";

    /// <summary>
    /// Kilit alınırsa dinlemeyi başlatıp true döner. Sahip başka bir kopyaysa komut
    /// satırındaki callback'i ona iletip false döner.
    /// </summary>
    public static bool TryClaimOwnership(string productKey, string scheme)
    {
        // The Local\ prefix limits the lock to the current session. For productKey "Foo" the names
        // are Local\GalriVio.Foo.SingleInstance and the pipe GalriVio.Foo.OAuthCallback.
        string mutexName = @"Local\GalriVio." + productKey + ".SingleInstance";
        _mutexName = mutexName;
        _pipeName = "GalriVio." + productKey + ".OAuthCallback";
        try
        {
            // The out flag tells whether this call created and took the mutex; false means another
            // process in the session already holds it.
            _mutex = new Mutex(initiallyOwned: true, mutexName, out bool owned);
            if (owned)
            {
                StartListening();
                return true;
            }

            // A second process with no callback argument returns false without contacting the
            // owner.
            string? forwarded = OAuthCallbackDispatcher.FindCallbackInCommandLine(scheme);
            if (!string.IsNullOrEmpty(forwarded))
            {
                ForwardToOwner(forwarded);
            }
            return false;
        }
        catch (Exception ex)
        {
            // If the mutex cannot be created, the process acts as owner so startup continues, but
            // no pipe listener is started.
            StartupDiagnostics.Write("SingleInstance", ex, null);
            return true;
        }
    }

    /// <summary>
    /// Kilidi bırakıp uygulamayı yeniden başlatan eylemi üretir; yeniden başlatma
    /// başarısız olursa kilit geri alınır.
    /// </summary>
    public static Action CreateRestartHandler(string arguments = "")
    {
        return () =>
        {
            // The lock is released first so the restarted process can claim it.
            ReleaseOwnership();

            try
            {
                AppInstance.Restart(arguments);
            }
            catch
            {
                TryReacquireOwnership();
                throw;
            }

            // Reaching here means Restart returned instead of ending the process; the lock is
            // retaken and the caller gets an exception.
            TryReacquireOwnership();
            throw new InvalidOperationException("AppInstance.Restart sureci sonlandirmadi");
        };
    }

    /// <summary>
    /// Bırakılmış tek-kopya kilidini yeniden almayı dener; başka bir süreç almışsa false döner.
    /// </summary>
    public static bool TryReacquireOwnership()
    {
        if (string.IsNullOrEmpty(_mutexName))
        {
            return false;
        }

        try
        {
            Mutex mutex = new Mutex(initiallyOwned: true, _mutexName, out bool owned);
            if (!owned)
            {
                mutex.Dispose();
                Trace.WriteLine("[WIPE] tek-kopya kilidi GERI ALINAMADI - baska bir surec kapmis");
                return false;
            }

            _mutex = mutex;
            Trace.WriteLine("[WIPE] yeniden baslatma dustu -> tek-kopya kilidi geri alindi");
            return true;
        }
        catch (Exception ex)
        {
            StartupDiagnostics.Write("SingleInstanceReacquire", ex, null);
            return false;
        }
    }

    /// <summary>Tek-kopya kilidini bırakır.</summary>
    public static void ReleaseOwnership()
    {
        try
        {
            // Each step is guarded on its own so Dispose still runs if ReleaseMutex throws, as it
            // does on a thread that doesn't own the mutex.
            _mutex?.ReleaseMutex();
        }
        catch
        {
        }
        try
        {
            _mutex?.Dispose();
        }
        catch
        {
        }
        _mutex = null;
    }

    private static void StartListening()
    {
        new Thread(() =>
        {
            // One server instance serves one connection; after the client finishes, the stream is
            // disposed and the loop builds a new one for the next callback.
            while (true)
            {
                try
                {
                    using NamedPipeServerStream server = new NamedPipeServerStream(
                        _pipeName,
                        PipeDirection.In,
                        1,
                        PipeTransmissionMode.Byte,
                        PipeOptions.None);
                    server.WaitForConnection();
                    using StreamReader reader = new StreamReader(server);
                    // ReadToEnd returns once the client closes its end, so the whole URL arrives
                    // as one string.
                    string? url = reader.ReadToEnd()?.Trim();
                    OAuthCallbackDispatcher.Dispatch(url, "ikinci-instance");
                    BringOwnerWindowToFront();
                }
                catch (Exception ex)
                {
                    StartupDiagnostics.Write("SingleInstance.Listen", ex, null);
                    Thread.Sleep(500);
                }
            }
        })
        { IsBackground = true, Name = "oauth-callback-pipe" }.Start();
    }

    /// <summary>
    /// Sahip kopyanın penceresini ön plana getirir.
    /// </summary>
    private static void BringOwnerWindowToFront()
    {
        try
        {
            // The listener runs on a background thread, so window calls are marshalled to the main
            // thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (Application.Current?.Windows.FirstOrDefault()?.Handler?.PlatformView is Microsoft.UI.Xaml.Window w)
                    {
                        w.Activate();
                        SetForegroundWindow(WindowNative.GetWindowHandle(w));
                    }
                }
                catch (Exception ex)
                {
                    StartupDiagnostics.Write("SingleInstance.Front", ex, null);
                }
            });
        }
        catch (Exception ex)
        {
            StartupDiagnostics.Write("SingleInstance.Front", ex, null);
        }
    }

    private static void ForwardToOwner(string url)
    {
        try
        {
            // The unchecked cast gives -1, letting any process, including the owner, take the
            // foreground when it raises its window.
            AllowSetForegroundWindow(unchecked((int)0xFFFFFFFF));
            using NamedPipeClientStream client = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out);
            // Waits up to 5000 ms for the owner's listener; a timeout is logged and the callback
            // is dropped.
            client.Connect(timeout: 5000);
            using (StreamWriter writer = new StreamWriter(client) { AutoFlush = true })
            {
                writer.Write(url);
            }
        }
        catch (Exception ex)
        {
            StartupDiagnostics.Write("SingleInstance.Forward", ex, null);
        }
    }

    [DllImport("user32.dll")]
    private static extern bool AllowSetForegroundWindow(int dwProcessId);

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);
}
