/*
 * Wipes local app data in two phases. RequestWipe writes a marker file (UTC time and process id)
 * into the parent of the data folder. On a later call, RunPendingWipe waits briefly for that
 * process to exit, renames the data folder to a timestamped sibling, clears Preferences except
 * four kept keys, and deletes the marker. Renamed leftovers are deleted on a background thread,
 * whose summary reaches listeners registered through WhenCleanupFinished. The attempt's outcome is
 * kept in LastAttempt for a one-time failure notice and telemetry; if the move throws, the marker
 * remains and the next RunPendingWipe retries.
 */
using System.Diagnostics;
using Microsoft.Maui.Storage;
using GalriVio.Client.AppInformationLibrary.Interfaces;

namespace GalriVio.Client.SettingsLibrary.UI.MAUI.Services;

/// <summary>Bir yerel veri silme denemesinin sonucu (telemetri icin).</summary>
public sealed record LocalDataWipeAttempt(bool Completed, string Step, string Error, int MoveAttempts, string PreviousProcess, int ElapsedMs);

/// <summary>
/// Hesap silme sonrasi yerel veriyi temizler: istek bir marker dosyasina yazilir,
/// sonraki acilista veri klasoru kenara tasinir, Preferences temizlenir (dil, edinim
/// ve kamera ayarlari korunur) ve kalinti klasorler arka planda silinir.
/// </summary>
public static class LocalDataWipe
{
    private const string DefaultDataFolderName = "prod";
    private const string MarkerFileName = "wipe.pending";

    private const string AppLanguagePreferenceKey = "AppLanguage";
    private const string AcquisitionResolveAttemptedPreferenceKey = "acq_resolve_attempted";
    private const string CameraPreviewRotationPreferenceKey = "CameraPreviewRotation";
    private const string CameraPreviewMirrorPreferenceKey = "CameraPreviewMirror";

    public static Action RestartHandler;

    private static readonly object _cleanupGate = new();
    /// <summary>
    /// 0 until TakeFailureNotice first returns true, then 1.
    /// </summary>
    private static int _failureNoticeTaken;
    private static string _dataPath;
    /// <summary>
    /// Set to 1 by the first StartBackgroundSweep that finds leftover folders, so at most one sweep
    /// thread starts per process.
    /// </summary>
    private static int _sweepStarted;
    /// <summary>
    /// Stays null until a sweep publishes; while null, listeners pile up in _cleanupFinished. Both
    /// fields are only touched under _cleanupGate.
    /// </summary>
    private static LocalDataWipeCleanup _cleanupResult;
    private static Action<LocalDataWipeCleanup> _cleanupFinished;

    /// <summary>
    /// With the default data folder this is "prod.wiping-"; RunPendingWipe appends a millisecond
    /// timestamp and StartBackgroundSweep searches with it as a prefix.
    /// </summary>
    private static string GraveyardPrefix => Path.GetFileName(DataPath) + ".wiping-";

    public static bool CompletedThisLaunch { get; private set; }

    public static LocalDataWipeAttempt LastAttempt { get; private set; }

    /// <summary>
    /// False both when no wipe was attempted and when it completed; true only after a found request
    /// failed.
    /// </summary>
    public static bool FailedThisLaunch
    {
        get
        {
            var attempt = LastAttempt;
            return attempt is not null && !attempt.Completed;
        }
    }

    /// <summary>Basarisizlik bildirimini surec basina yalniz bir kez verir.</summary>
    public static bool TakeFailureNotice()
    {
        // The Exchange runs only once FailedThisLaunch is true, so a call made before a failure
        // does not use up the single notice.
        return FailedThisLaunch && Interlocked.Exchange(ref _failureNoticeTaken, 1) == 0;
    }

    public static void SetDataFolder(string dataFolderPath)
    {
        if (!string.IsNullOrWhiteSpace(dataFolderPath))
        {
            // Trailing separators are trimmed so GetFileName and GetDirectoryName act on the
            // folder itself: "C:\app\prod\" becomes "C:\app\prod", giving name "prod" and root
            // "C:\app". Blank input keeps the previous path.
            _dataPath = Path.GetFullPath(dataFolderPath.TrimEnd('\\', '/'));
        }
    }

    private static string DataPath => _dataPath ?? Path.Combine(FileSystem.AppDataDirectory, DefaultDataFolderName);

    /// <summary>
    /// The marker and the renamed folders live here, beside the data folder, so renaming the data
    /// folder never moves the marker.
    /// </summary>
    private static string Root => Path.GetDirectoryName(DataPath) ?? FileSystem.AppDataDirectory;

    private static string MarkerPath => Path.Combine(Root, MarkerFileName);

    public static bool RequestWipe()
    {
        try
        {
            Directory.CreateDirectory(Root);
            // Written as "time|pid"; WaitForRequestingProcessExit parses the part after '|'.
            File.WriteAllText(MarkerPath, $"{DateTime.UtcNow:O}|{Process.GetCurrentProcess().Id}");
            Trace.WriteLine("[WIPE] istek kaydedildi -> " + MarkerPath);
            return true;
        }
        catch (Exception ex)
        {
            Trace.WriteLine("[WIPE] istek YAZILAMADI: " + ex.Message);
            return false;
        }
    }

    public static void RunPendingWipe(string dataFolderPath = null)
    {
        if (dataFolderPath != null)
        {
            SetDataFolder(dataFolderPath);
        }

        var stopwatch = Stopwatch.StartNew();
        var previousProcess = "none";
        var moveAttempts = 0;
        // Lets the catch record LastAttempt only when a request was actually being processed.
        var requestFound = false;

        try
        {
            if (!File.Exists(MarkerPath))
            {
                // Even without a request, leftovers from an earlier wipe whose sweep did not
                // finish are picked up again.
                StartBackgroundSweep();
                return;
            }

            requestFound = true;
            Trace.WriteLine("[WIPE] bekleyen istek bulundu -> yerel veri siliniyor");

            previousProcess = WaitForRequestingProcessExit();

            if (Directory.Exists(DataPath))
            {
                // The millisecond stamp keeps each rename target unique, so a new wipe does not
                // collide with leftovers still waiting for deletion.
                var graveyard = Path.Combine(Root, GraveyardPrefix + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff"));
                MoveWithRetry(DataPath, graveyard, ref moveAttempts);
                Trace.WriteLine("[WIPE] prod -> " + Path.GetFileName(graveyard));
            }
            else
            {
                Trace.WriteLine("[WIPE] prod klasörü zaten yok");
            }

            // ClearPreferences swallows its own errors, so a Preferences failure does not block
            // marker deletion.
            ClearPreferences();

            try
            {
                // The marker is removed last; a crash before this point makes the next call redo
                // the whole wipe.
                File.Delete(MarkerPath);
            }
            catch
            {
                // Marker silinemezse sonraki acilista tekrar denenir
            }

            CompletedThisLaunch = true;
            LastAttempt = new LocalDataWipeAttempt(true, "done", null, moveAttempts, previousProcess, (int)stopwatch.ElapsedMilliseconds);
            Trace.WriteLine($"[WIPE] tamamlandi ({stopwatch.ElapsedMilliseconds} ms) -> kalinti arka planda silinecek");

            StartBackgroundSweep();
        }
        catch (Exception ex)
        {
            if (requestFound)
            {
                // The step is "move" once at least one Directory.Move was tried, otherwise
                // "before_move"; the marker is left so the request stays pending.
                LastAttempt = new LocalDataWipeAttempt(false, moveAttempts > 0 ? "move" : "before_move", DescribeError(ex), moveAttempts, previousProcess, (int)stopwatch.ElapsedMilliseconds);
            }
            Trace.WriteLine($"[WIPE] BASARISIZ (istek duruyor, sonraki acilista tekrar denenecek): {ex}");
        }
    }

    /// <summary>
    /// Deleting the marker is the whole cancellation; already renamed leftovers are still swept
    /// later.
    /// </summary>
    public static void CancelPendingWipe()
    {
        try
        {
            if (File.Exists(MarkerPath))
            {
                File.Delete(MarkerPath);
            }
            Trace.WriteLine("[WIPE] bekleyen istek operator tarafindan IPTAL edildi");
        }
        catch (Exception ex)
        {
            Trace.WriteLine("[WIPE] istek iptal edilemedi: " + ex.Message);
        }
    }

    private static string DescribeError(Exception ex)
    {
        // Yields the exception type name plus HResult as eight uppercase hex digits, leaving the
        // message out of telemetry.
        return $"{ex.GetType().Name} 0x{ex.HResult:X8}";
    }

    /// <summary>Istegi yazan onceki surec hala calisiyorsa kapanmasini bekler.</summary>
    private static string WaitForRequestingProcessExit()
    {
        try
        {
            // Outcomes: "none" for an unreadable pid or this same process, "gone" when the pid is
            // not running or belongs to a differently named program, "exited" or "timeout" after
            // waiting up to 8 seconds, and "error" on any other failure.
            var parts = File.ReadAllText(MarkerPath).Split('|');
            if (parts.Length < 2 || !int.TryParse(parts[1], out var pid))
            {
                return "none";
            }

            var current = Process.GetCurrentProcess();
            if (pid == current.Id)
            {
                return "none";
            }

            Process previous;
            try
            {
                previous = Process.GetProcessById(pid);
            }
            catch
            {
                return "gone";
            }

            // Comparing process names guards against the pid having been reused by an unrelated
            // program.
            if (!string.Equals(previous.ProcessName, current.ProcessName, StringComparison.OrdinalIgnoreCase))
            {
                return "gone";
            }

            Trace.WriteLine($"[WIPE] onceki surec (pid={pid}) hala canli -> olmesi bekleniyor");
            var exited = previous.WaitForExit(8000);
            Trace.WriteLine($"[WIPE] onceki surec exited={exited}");
            return exited ? "exited" : "timeout";
        }
        catch (Exception ex)
        {
            Trace.WriteLine("[WIPE] onceki surec beklenemedi (yok sayildi): " + ex.Message);
            return "error";
        }
    }

    /// <summary>
    /// Up to 10 tries with 500 ms sleeps between them. The 10th IOException or
    /// UnauthorizedAccessException fails its filter and propagates, as does any other exception
    /// immediately. The count is passed by ref so the caller's failure record keeps it even when
    /// this throws.
    /// </summary>
    private static void MoveWithRetry(string source, string destination, ref int attemptCount)
    {
        for (var attempt = 1; ; attempt++)
        {
            attemptCount = attempt;
            try
            {
                Directory.Move(source, destination);
                if (attempt > 1)
                {
                    Trace.WriteLine($"[WIPE] tasima {attempt}. denemede basarili");
                }
                return;
            }
            catch (IOException) when (attempt < 10)
            {
                Trace.WriteLine($"[WIPE] tasima {attempt}. deneme kilitli -> 500ms sonra tekrar");
                Thread.Sleep(500);
            }
            catch (UnauthorizedAccessException) when (attempt < 10)
            {
                Trace.WriteLine($"[WIPE] tasima {attempt}. deneme erisim reddi -> 500ms sonra tekrar");
                Thread.Sleep(500);
            }
        }
    }

    private static void ClearPreferences()
    {
        try
        {
            // Kept values are read before Clear; SafeGet falls back if a read throws. Afterwards
            // only non-blank strings and a true flag are restored.
            var language = SafeGet(AppLanguagePreferenceKey, string.Empty);
            var acquisitionAttempted = SafeGet(AcquisitionResolveAttemptedPreferenceKey, false);
            var cameraRotation = SafeGet(CameraPreviewRotationPreferenceKey, string.Empty);
            var cameraMirror = SafeGet(CameraPreviewMirrorPreferenceKey, string.Empty);

            Preferences.Default.Clear();

            if (!string.IsNullOrWhiteSpace(language))
            {
                Preferences.Default.Set(AppLanguagePreferenceKey, language);
            }
            if (acquisitionAttempted)
            {
                Preferences.Default.Set(AcquisitionResolveAttemptedPreferenceKey, true);
            }
            if (!string.IsNullOrWhiteSpace(cameraRotation))
            {
                Preferences.Default.Set(CameraPreviewRotationPreferenceKey, cameraRotation);
            }
            if (!string.IsNullOrWhiteSpace(cameraMirror))
            {
                Preferences.Default.Set(CameraPreviewMirrorPreferenceKey, cameraMirror);
            }

            Trace.WriteLine($"[WIPE] Preferences temizlendi (korunan: dil='{language}' " +
                            $"acqAttempted={acquisitionAttempted} camRot={!string.IsNullOrWhiteSpace(cameraRotation)} " +
                            $"camMirror={!string.IsNullOrWhiteSpace(cameraMirror)})");
        }
        catch (Exception ex)
        {
            Trace.WriteLine("[WIPE] Preferences temizlenemedi (yok sayildi): " + ex.Message);
        }
    }

    private static T SafeGet<T>(string key, T fallback)
    {
        try
        {
            return Preferences.Default.Get(key, fallback);
        }
        catch
        {
            return fallback;
        }
    }

    private static void StartBackgroundSweep()
    {
        string[] dirs;
        try
        {
            if (!Directory.Exists(Root))
            {
                return;
            }
            // Only direct children of the root that match the leftover prefix are collected.
            dirs = Directory.GetDirectories(Root, GraveyardPrefix + "*");
        }
        catch
        {
            return;
        }

        // Checked before claiming _sweepStarted, so a call with nothing to delete does not use up
        // the single sweep.
        if (dirs.Length == 0)
        {
            return;
        }

        if (Interlocked.Exchange(ref _sweepStarted, 1) == 1)
        {
            return;
        }

        Trace.WriteLine($"[WIPE] {dirs.Length} kalinti klasoru arka planda siliniyor");

        try
        {
            // A background thread does not keep the process alive on exit, and below-normal
            // priority keeps deletion from competing with startup work.
            new Thread(() => SweepGraveyard(dirs))
            {
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal,
                Name = "LocalDataWipe.Sweep"
            }.Start();
        }
        catch (Exception ex)
        {
            Trace.WriteLine("[WIPE] arka plan silme baslatilamadi: " + ex.Message);
        }
    }

    private static void SweepGraveyard(string[] dirs)
    {
        var stopwatch = Stopwatch.StartNew();
        var failed = 0;
        string firstError = null;

        // Each folder is deleted on its own; a failure is counted and only the first error
        // description is kept.
        foreach (var dir in dirs)
        {
            try
            {
                Directory.Delete(dir, true);
                Trace.WriteLine("[WIPE] kalinti silindi: " + Path.GetFileName(dir));
            }
            catch (Exception ex)
            {
                failed++;
                firstError ??= DescribeError(ex);
                Trace.WriteLine("[WIPE] kalinti silinemedi (" + Path.GetFileName(dir) + "): " + ex.Message);
            }
        }

        Trace.WriteLine($"[WIPE] arka plan silme bitti: {dirs.Length - failed}/{dirs.Length} klasor, {stopwatch.ElapsedMilliseconds} ms");
        // Elapsed time is clamped to int.MaxValue before narrowing.
        PublishCleanup(new LocalDataWipeCleanup(dirs.Length, failed, (int)Math.Min(stopwatch.ElapsedMilliseconds, int.MaxValue), firstError));
    }

    /// <summary>Arka plan silme bittiginde (ya da zaten bittiyse hemen) dinleyiciyi cagirir.</summary>
    public static void WhenCleanupFinished(Action<LocalDataWipeCleanup> handler)
    {
        LocalDataWipeCleanup result;
        // Checking and subscribing under the same lock as PublishCleanup means each handler is
        // either queued before publication and invoked there, or sees the result and is invoked
        // here, exactly once. The call itself happens outside the lock.
        lock (_cleanupGate)
        {
            result = _cleanupResult;
            if (result is null)
            {
                _cleanupFinished += handler;
            }
        }

        if (result is not null)
        {
            SafeInvoke(handler, result);
        }
    }

    private static void PublishCleanup(LocalDataWipeCleanup result)
    {
        Action<LocalDataWipeCleanup> handlers;
        lock (_cleanupGate)
        {
            _cleanupResult = result;
            handlers = _cleanupFinished;
            // Clearing the list makes queued handlers run once; later registrations see
            // _cleanupResult instead.
            _cleanupFinished = null;
        }

        if (handlers == null)
        {
            return;
        }

        // Handlers run one by one on the sweep thread, each wrapped so one throwing does not stop
        // the rest.
        foreach (var handler in handlers.GetInvocationList())
        {
            SafeInvoke((Action<LocalDataWipeCleanup>)handler, result);
        }
    }

    private static void SafeInvoke(Action<LocalDataWipeCleanup> handler, LocalDataWipeCleanup result)
    {
        try
        {
            handler(result);
        }
        catch (Exception ex)
        {
            Trace.WriteLine("[WIPE] silme sonucu dinleyicisi hata verdi: " + ex.Message);
        }
    }

    /// <summary>
    /// Does nothing when telemetry is null.
    /// </summary>
    public static void ReportLaunchTelemetry(IAppTelemetry telemetry)
    {
        if (telemetry is null)
        {
            return;
        }

        try
        {
            var attempt = LastAttempt;
            if (attempt is not null)
            {
                // Nothing is sent when no request was found at launch.
                var eventName = attempt.Completed ? "local_wipe_completed" : "local_wipe_failed";
                telemetry.Event(eventName);
                telemetry.Log(eventName, new (string, object)[]
                {
                    ("step", attempt.Step),
                    ("error", attempt.Error ?? string.Empty),
                    ("move_attempts", attempt.MoveAttempts),
                    ("previous_process", attempt.PreviousProcess),
                    ("elapsed_ms", attempt.ElapsedMs)
                });
            }

            // This log may fire immediately or later from the sweep thread, and never if no sweep
            // publishes.
            WhenCleanupFinished(cleanup =>
            {
                try
                {
                    telemetry.Log("local_wipe_cleanup_finished", new (string, object)[]
                    {
                        ("folders", cleanup.Folders),
                        ("failed_folders", cleanup.FailedFolders),
                        ("elapsed_ms", cleanup.ElapsedMs),
                        ("error", cleanup.FirstError ?? string.Empty)
                    });
                }
                catch
                {
                    // Telemetri hatasi yok sayilir
                }
            });
        }
        catch
        {
            // Telemetri hatasi yok sayilir
        }
    }
}
