using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;

namespace GalriVio.Client.AppInformationLibrary.Diagnostics;

/// <summary>
/// Trace.Listeners'a asenkron bir dosya dinleyicisi ekler; böylece tüm Trace.WriteLine çağrılarının
/// aynısı debug.log dosyasına da düşer.
///
/// Dosya yolu:
///   Paketli (MSIX) — ApplicationData.Current.LocalFolder\GalriVio\debug.log
///   Paketsiz       — %TEMP%\GalriVio\debug.log
///
/// Akış:
///   Trace.WriteLine("...") → AsyncFileTraceListener.WriteLine → BlockingCollection.Add → DrainLoop thread → StreamWriter.WriteLine
/// Yazma arka plan thread'inde yapılır; UI thread'i log yazmayı beklemez.
///
/// Açılışta mevcut debug.log, debug.prev.log olarak kopyalanır (önceki oturumun logu korunur).
/// debug.log başka bir süreç tarafından kilitliyse debug.&lt;pid&gt;.log kullanılır.
/// </summary>
public static class DebugFileSink
{
  /// <summary>Sink'in gerçekte log yazdığı dosya yolu.</summary>
  public static string? LogPath { get; private set; }

  /// <summary>Sink kuruldu mu?</summary>
  public static bool IsInstalled => Volatile.Read(ref _installed) == 1;

  /// <summary>Uygulamaya özel günlük dizini. Verilmezse <see cref="SetReleaseLogEnabledOnDevice"/> sink'i
  /// <see cref="ResolveLogDir"/> varsayılanıyla kurar.</summary>
  public static string? PreferredDirectory { get; set; }

  /// <summary>Release'te "log açık" marker dosyasının yolu.</summary>
  private static string ReleaseLogMarkerPath() => Path.Combine(ResolveLogDir(), ReleaseLogMarkerName);

  /// <summary>Release'te gizli test loglama marker dosyası açık mı?</summary>
  public static bool IsReleaseLogEnabledOnDevice()
  {
    // Any failure to resolve or check the path reads as disabled.
    try { return File.Exists(ReleaseLogMarkerPath()); }
    catch { return false; }
  }

  /// <summary>Release'te gizli test loglamayı aç/kapat: marker dosyası + sink'i anında devreye al (açarken).</summary>
  public static void SetReleaseLogEnabledOnDevice(bool enabled)
  {
    try
    {
      var marker = ReleaseLogMarkerPath();
      if (enabled)
      {
        // The log directory may not exist yet on first enable.
        Directory.CreateDirectory(Path.GetDirectoryName(marker)!);
        if (!File.Exists(marker))
        {
          // The content is only a UTC timestamp and is never read. An existing marker keeps its
          // original content.
          File.WriteAllText(marker, DateTime.UtcNow.ToString("O"));
        }

        // Sink'i burada da kuruyoruz; kurulum idempotent olduğu için tekrar çağrı zararsız.
        if (string.IsNullOrWhiteSpace(PreferredDirectory))
        {
          Install();
        }
        else
        {
          InstallInDirectory(PreferredDirectory);
        }
      }
      else if (File.Exists(marker))
      {
        File.Delete(marker);
      }

      // Disabling only removes the marker. A sink that is already installed keeps writing for the
      // rest of the process.
      Trace.WriteLine("[TESTERLOG] release log " + (enabled ? "ACIK" : "kapali") + " -> " + (LogPath ?? "(sink yok)"));
    }
    catch (Exception ex)
    {
      Trace.WriteLine("[TESTERLOG] isaret yazilamadi: " + ex.GetType().Name + ": " + ex.Message);
    }
  }

  /// <summary>Sink'i varsayılan log dizininde kurar. Tekrar çağırmak zararsızdır, ikinci çağrı atlanır.</summary>
  /// <param name="productName">Log dizini altında kullanılacak alt klasör adı; verilmezse doğrudan log dizini kullanılır.</param>
  public static void Install(string? productName = null)
  {
    // With productName, "MyApp" gives <log dir>\MyApp, which is separate from the marker's
    // directory.
    var dir = ResolveLogDir();
    if (!string.IsNullOrWhiteSpace(productName))
    {
      dir = Path.Combine(dir, productName);
    }

    InstallCore(dir);
  }

  /// <summary>Sink'i verilen dizinde kurar; dizin boşsa <see cref="Install"/> varsayılanına düşer.</summary>
  public static void InstallInDirectory(string directory)
  {
    if (string.IsNullOrWhiteSpace(directory))
    {
      Install();
      return;
    }

    InstallCore(directory);
  }

  private static void InstallCore(string dir)
  {
    // İkinci çağrı atlanır: idempotent.
    if (Interlocked.Exchange(ref _installed, 1) == 1)
    {
      return;
    }

    // The flag is set before the attempt, so a failed install is not retried. Later calls still
    // return early and LogPath stays null.
    try
    {
      Directory.CreateDirectory(dir);
      var path = PickPath(dir);
      var listener = new AsyncFileTraceListener(path) { Name = "GalriVioFileSink" };
      // LogPath is assigned only after the listener is added. A non-null LogPath therefore means
      // the file is open and attached to Trace.
      Trace.Listeners.Add(listener);
      LogPath = path;
      Trace.WriteLine("[DebugFileSink] installed → " + path);
    }
    catch (Exception ex)
    {
      // Log açılamadı (yetki yok, disk dolu, vb.). Uygulama dosya sink'i olmadan da çalışsın.
      Debug.WriteLine("[DebugFileSink] install failed: " + ex.GetType().Name + ": " + ex.Message);
    }
  }

  /// <summary>debug.log başka bir süreç tarafından kilitli değilse onu, kilitliyse debug.&lt;pid&gt;.log'u döndürür.
  /// Bu durumda bir günden eski debug.*.log dosyaları (debug.prev.log hariç) silinir.</summary>
  private static string PickPath(string dir)
  {
    var main = Path.Combine(dir, "debug.log");
    if (!IsOpenElsewhere(main))
    {
      return main;
    }

    // Bir günden eski debug.<pid>.log'ları temizle.
    try
    {
      foreach (var old in Directory.EnumerateFiles(dir, "debug.*.log"))
      {
        var fileName = Path.GetFileName(old);
        if (fileName == "debug.prev.log")
        {
          continue;  // önceki oturumun yedeği, silinmez.
        }

        // Files not written for more than 24 hours are deleted. This runs only when debug.log is
        // locked, and it can remove other instances' per-process logs.
        if (File.GetLastWriteTimeUtc(old) < DateTime.UtcNow.AddDays(-1))
        {
          try { File.Delete(old); } catch { /* kilitliyse geç */ }
        }
      }
    }

    catch { }

    // The process id keeps concurrently running instances on separate files.
    return Path.Combine(dir, $"debug.{Environment.ProcessId}.log");
  }

  /// <summary>Dosya başka bir süreç tarafından açık mı? Özel erişimle açılamıyorsa (IOException) true.</summary>
  private static bool IsOpenElsewhere(string path)
  {
    if (!File.Exists(path))
    {
      return false;
    }

    try
    {
      // FileShare.None fails with IOException while any other handle is open. That includes the
      // ReadWrite handle held by a running sink.
      using var fs = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
      return false;
    }

    catch (IOException)
    {
      return true;  // dosya başka bir süreç tarafından kullanılıyor.
    }

    catch
    {
      return false;  // UnauthorizedAccessException vb. — kilit sayılmaz.
    }
  }

  /// <summary>Log dizini: paketli uygulamada LocalFolder\GalriVio, aksi halde %TEMP%\GalriVio.</summary>
  private static string ResolveLogDir()
  {
    try
    {
      // This throws outside a packaged app, and the catch below then falls back to the temp
      // folder.
      var localFolder = Windows.Storage.ApplicationData.Current.LocalFolder.Path;
      if (!string.IsNullOrEmpty(localFolder))
      {
        return Path.Combine(localFolder, "GalriVio");
      }
    }

    catch
    {
      // Packaged context yok — fallback
    }

    return Path.Combine(Path.GetTempPath(), "GalriVio");
  }

  /// <summary>Trace.WriteLine çağrılarını bir background thread üzerinden dosyaya yazar.
  /// UI/App thread'ini bloklamaz; I/O yavaşlığı drain thread'inde kalır.</summary>
  private sealed class AsyncFileTraceListener : TraceListener
  {
    private readonly StreamWriter _writer;
    private readonly Thread _worker;
    /// <summary>
    /// The queue is unbounded, so Add never waits. A slow disk grows memory instead of stalling the
    /// tracing thread.
    /// </summary>
    private readonly BlockingCollection<string> _queue = new(new ConcurrentQueue<string>());
    private readonly StringBuilder _partial = new();

    public AsyncFileTraceListener(string path)
    {
      // Eski log dosyası varsa debug.prev.log olarak kopyala.
      try
      {
        if (File.Exists(path))
        {
          var prev = Path.Combine(Path.GetDirectoryName(path)!, "debug.prev.log");
          // The file is copied, not moved, because FileMode.Create below truncates the original.
          // Only one previous session is kept, overwritten on each start.
          File.Copy(path, prev, overwrite: true);
        }
      }
      catch
      {
      }

      // FileShare.ReadWrite lets the log be read while it is open. A second instance probing with
      // FileShare.None sees it as locked and picks debug.<pid>.log.
      var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
      // AutoFlush is off. DrainLoop flushes once the queue empties, so a burst of lines costs a
      // single flush.
      _writer = new StreamWriter(stream) { AutoFlush = false };
      // A background thread does not keep the process alive. Queued lines reach the file at exit
      // only if Dispose runs first.
      _worker = new Thread(DrainLoop) { IsBackground = true, Name = "DebugFileSink.Drain", Priority = ThreadPriority.BelowNormal };
      _worker.Start();
    }

    public override void Write(string? message)
    {
      // Trace.Write (satır sonu olmadan) partial buffer'a birikir; sonraki WriteLine ile kuyruğa gider.
      if (!string.IsNullOrEmpty(message))
      {
        _ = _partial.Append(message);
      }
    }

    public override void WriteLine(string? message)
    {
      string line;
      if (_partial.Length > 0)
      {
        // Appending null adds nothing, so Write("a") followed by WriteLine(null) emits "a".
        _ = _partial.Append(message);
        line = _partial.ToString();
        _ = _partial.Clear();
      }
      else
      {
        line = message ?? string.Empty;
      }

      try
      {
        // After CompleteAdding, Add throws InvalidOperationException and the line is dropped.
        _queue.Add(line);
      }
      catch (InvalidOperationException)
      {
        // disposed
      }
    }

    /// <summary>Background drain thread'i: queue'ı consume edip dosyaya yaz.</summary>
    private void DrainLoop()
    {
      try
      {
        foreach (var line in _queue.GetConsumingEnumerable())
        {
          try
          {
            _writer.WriteLine(line);
            // Count is checked after each write, so flushing happens only when nothing else is
            // waiting.
            if (_queue.Count == 0)
            {
              // Queue boş — flush
              _writer.Flush();
            }
          }
          catch
          {
            // Yazma başarısız; log satırı kaybolsun ama uygulama çökmesin.
            Thread.Sleep(100);
          }
        }
      }
      catch
      {
        // Collection CompleteAdding/Dispose sırasında fırladı; sessiz kapan
      }
      finally
      {
        try
        {
          // This is reached once the consuming enumerable ends after CompleteAdding. It flushes
          // the tail before the writer is closed.
          _writer.Flush();
          _writer.Dispose();
        }
        catch
        {
        }
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // CompleteAdding lets the drain loop finish the remaining items and exit. Join caps the
        // wait at 2000 ms, after which unwritten lines are abandoned.
        try { _queue.CompleteAdding(); } catch { }
        // Drain bitsin diye kısa bekle
        try { _ = _worker.Join(2000); } catch { }
      }

      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Holds 0 or 1. It is written only through Interlocked.Exchange and read through Volatile.Read.
  /// </summary>
  private static int _installed;

  /// <summary>"release-log.enabled" dosyası varsa release'te de dosya loglaması açık sayılır.
  /// İçeriği okunmaz — yalnız varlığı önemlidir.</summary>
  private const string ReleaseLogMarkerName = "release-log.enabled";
}
