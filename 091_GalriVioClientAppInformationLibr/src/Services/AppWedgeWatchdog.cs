using System.Diagnostics;
using GalriVio.Client.AppInformationLibrary.Models;

namespace GalriVio.Client.AppInformationLibrary.Services;

/// <summary>
/// Son çare donma koruması.
///
/// UI thread'den BAĞIMSIZ bir zamanlayıcı (Timer), host'un sağladığı yoklama ile ana
/// iş parçacığının ne kadar süredir kesintisiz takılı olduğunu ölçer. Eşik aşılırsa
/// uygulama yeniden başlatılır ve mevcut süreç sonlandırılır.
///
/// Sağlık koşulları:
///   • Yeniden başlatıcı, eski süreç kapansın diye birkaç saniye bekler (mutex).
///   • Sigorta: sık donarsa döngüye girmesin diye iki yeniden başlatma arasında
///     en az MinRestartInterval süre olmalı.
/// </summary>
public static class AppWedgeWatchdog
{
    /// <summary>
    /// Replaced by Install; these defaults apply until then.
    /// </summary>
    private static AppWedgeWatchdogOptions _options = new();

    private static Timer? _timer;
    /// <summary>
    /// Set once a restart begins so later ticks cannot start a second one. It is cleared only when
    /// the restart is abandoned.
    /// </summary>
    private static bool _restarting;
    private static Func<long>? _probe;

    private static string DiagnosticsDir =>
        Path.Combine(Path.GetTempPath(), _options.DiagnosticsFolderName);

    private static string MarkerPath => Path.Combine(DiagnosticsDir, "wedge-restart.marker");
    private static string HistoryPath => Path.Combine(DiagnosticsDir, "wedge-restart.history.log");

    private static void AppendHistory(string line)
    {
        try
        {
            Directory.CreateDirectory(DiagnosticsDir);
            File.AppendAllText(HistoryPath,
                $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} pid={Environment.ProcessId} {line}{Environment.NewLine}");
        }
        catch { }
    }

    /// <summary>
    /// Gözcüyü kur — bir kez çağrılır. İlk kontrol 5 sn sonra, ardından 2 sn aralıkla yapılır.
    /// </summary>
    /// <param name="wedgeProbe">
    /// Çizimden BAĞIMSIZ yoklama — iş parçacığının kesintisiz takılı kaldığı süreyi (ms)
    /// döner; sağlıklıysa eşikten küçük bir değer. Bunu host sağlar.
    /// </param>
    public static void Install(Func<long> wedgeProbe,
        AppWedgeWatchdogOptions? options = null)
    {
        if (wedgeProbe is null) return;
        // Only the first call takes effect; later calls keep the first probe and options.
        if (_timer is not null) return;

        _probe = wedgeProbe;
        _options = options ?? new();

        // Runs on a timer thread independent of the UI thread. The first check is at 5 s, then
        // every 2 s.
        _timer = new Timer(_ =>
        {
            // Exceptions are swallowed so a failing probe or file error never ends the timer
            // callbacks.
            try { Tick(); }
            catch { }
        }, null,
            dueTime: 5000, period: 2000);

        Trace.WriteLine(
            $"[WEDGE] gozcu kuruldu — esik {_options.RestartAfterStalledMs} ms, " +
            $"min aralik {_options.MinRestartInterval.TotalMinutes:0} dk");
    }

    private static void Tick()
    {
        if (_restarting || _probe is null) return;

        var stalledMs = _probe();
        // With default options, a probe returning 19999 ms is healthy and 20000 ms triggers a
        // restart.
        if (stalledMs < _options.RestartAfterStalledMs) return;

        if (!MayRestartNow(out string reason))
        {
            Trace.WriteLine($"[WEDGE] {stalledMs} ms takili ama yeniden baslatilmiyor: {reason}");
            return;
        }

        _restarting = true;
        Restart(stalledMs);
    }

    private static bool MayRestartNow(out string reason)
    {
        try
        {
            // The marker's write time marks the last restart. With defaults, a new restart within
            // 3 minutes of it is refused.
            if (File.Exists(MarkerPath))
            {
                var since = DateTime.UtcNow - File.GetLastWriteTimeUtc(MarkerPath);
                if (since < _options.MinRestartInterval)
                {
                    reason = $"son yeniden baslatma {since.TotalSeconds:0} sn once " +
                        $"(en az {_options.MinRestartInterval.TotalMinutes:0} dk gerekiyor)";
                    return false;
                }
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine("[WEDGE] marker okunamadi: " + ex.GetType().Name + ": " + ex.Message);
        }

        // An unreadable marker does not block a restart.
        reason = string.Empty;
        return true;
    }

    private static void Restart(long stalledForMs)
    {
        var exePath = Environment.ProcessPath;
        Trace.WriteLine(
            $"[WEDGE] 🔴 {stalledForMs} ms kesintisiz takili — UYGULAMA YENIDEN BASLATILIYOR. exe={exePath}");
        AppendHistory($"YENIDEN BASLATILIYOR — {stalledForMs} ms kesintisiz takili");

        try
        {
            Directory.CreateDirectory(DiagnosticsDir);
            // Written before the exe path check, so even an abandoned restart starts the minimum
            // interval.
            File.WriteAllText(MarkerPath, DateTime.UtcNow.ToString("O"));
        }
        catch { }

        try
        {
            _options.OnBeforeRestart?.Invoke();
        }
        catch (Exception ex)
        {
            Trace.WriteLine("[WEDGE] OnBeforeRestart hata verdi: " + ex.GetType().Name + ": " + ex.Message);
        }

        if (string.IsNullOrEmpty(exePath))
        {
            Trace.WriteLine("[WEDGE] exe yolu bilinmiyor — yeniden baslatma IPTAL");
            _restarting = false;
            return;
        }

        try
        {
            // cmd waits MutexReleaseDelaySeconds and then starts the same exe, giving this process
            // time to exit first.
            Process.Start(new ProcessStartInfo
            {
                FileName = "cmd.exe",
                Arguments =
                    $"/c timeout /t {_options.MutexReleaseDelaySeconds} /nobreak > nul & " +
                    $"start \"\" \"{exePath}\"",
                CreateNoWindow = true,
                UseShellExecute = false,
            });
        }
        catch (Exception ex)
        {
            Trace.WriteLine("[WEDGE] baslatici kurulamadi: " + ex.GetType().Name + ": " + ex.Message +
                " — yeniden baslatma IPTAL");
            _restarting = false;
            return;
        }

        try
        {
            // Reached only after the restarter has launched. If Kill fails, _restarting stays true
            // and this process attempts no further restart.
            Process.GetCurrentProcess().Kill();
        }
        catch (Exception ex)
        {
            Trace.WriteLine("[WEDGE] Kill basarisiz: " + ex.GetType().Name + ": " + ex.Message);
        }
    }
}
