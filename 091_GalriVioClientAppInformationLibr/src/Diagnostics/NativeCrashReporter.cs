/*
 * Captures native crashes as minidump files from inside a process-wide exception filter, and on a
 * later start uploads whatever dump files are left over. Install sets the three static strings
 * that both halves read, registers the filter, and then starts the upload pass without waiting for
 * it. The two halves meet only in the dump folder, so a dump is picked up only by a later process
 * that calls Install with the same appName. Errors in both halves are caught and are only traced
 * or ignored.
 */
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;

namespace GalriVio.Client.AppInformationLibrary.Diagnostics;

/// <summary>
/// Native (süreç-ölümü) çökmeleri yakalar; managed <c>AppDomain.UnhandledException</c> bunlarda çalışmaz.
/// İki aşamada çalışır:
///
/// 1. <see cref="Install"/> <c>SetUnhandledExceptionFilter</c> kaydeder; filtre <c>MiniDumpWriteDump</c> ile
///    <c>%LOCALAPPDATA%\GalriVio\CrashDumps\&lt;App&gt;\crash_&lt;pid&gt;_&lt;ts&gt;_&lt;tick&gt;.dmp</c>
///    dosyasını yazar.
///
/// 2. Bir sonraki süreçte <see cref="Install"/> bekleyen dosyaları Sentry'ye
///    <c>/api/&lt;projeId&gt;/minidump/?sentry_key=&lt;key&gt;</c> ile gönderir; başarılı yüklenen dosya silinir.
///
/// Windows'da kullanımı:
/// <code>NativeCrashReporter.Install("https://&lt;key&gt;@o0.ingest.sentry.io/&lt;projectId&gt;", "MyApp", version);</code>
/// Sentry DSN verilmezse handler kurulmaz.</summary>
public static class NativeCrashReporter
{
  /// <summary>
  /// Set by Install before the filter is registered and before the upload pass starts; both of them
  /// read these fields.
  /// </summary>
  private static string _dsn = string.Empty;
  private static string _release = string.Empty;
  private static string _dumpFolder = string.Empty;
  private const int MiniDumpType = 0x00001000;
  private const int EXCEPTION_CONTINUE_SEARCH = 0;
  /// <summary>
  /// Keeps the delegate handed to native code reachable, so it is not garbage-collected while
  /// Windows still holds its function pointer.
  /// </summary>
  private static UnhandledExceptionFilterDelegate? _filter;

  [DllImport("kernel32.dll")]
  private static extern nint SetUnhandledExceptionFilter(UnhandledExceptionFilterDelegate filter);

  [DllImport("kernel32.dll")]
  private static extern uint GetCurrentThreadId();

  [DllImport("kernel32.dll")]
  private static extern nint GetCurrentProcess();

  [DllImport("kernel32.dll")]
  private static extern uint GetCurrentProcessId();

  [DllImport("dbghelp.dll", SetLastError = true)]
  private static extern bool MiniDumpWriteDump(nint hProcess, uint processId, SafeHandle hFile, int dumpType,
    ref MINIDUMP_EXCEPTION_INFORMATION exceptionParam, nint userStreamParam, nint callbackParam);

  /// <summary>
  /// Does nothing when the DSN or appName is blank. appVersion is not checked, so an empty version
  /// gives a release such as "MyApp@".
  /// </summary>
  public static void Install(string sentryDsn, string appName, string appVersion)
  {
    if (string.IsNullOrWhiteSpace(sentryDsn) || string.IsNullOrWhiteSpace(appName))
    {
      return;
    }

    _dsn = sentryDsn;
    _release = appName + "@" + appVersion;
    _dumpFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
      "GalriVio", "CrashDumps", appName);

    // The filter is registered before uploads begin, so a crash during uploading is also caught.
    // The upload task is discarded; it catches its own errors and runs on the calling thread until
    // its first await.
    InstallHandler();
    _ = ProcessPendingDumpsAsync();
  }

  /// <summary>Dump klasörünü oluştur ve native filtreyi kaydet.</summary>
  private static void InstallHandler()
  {
    try
    {
      // The folder has to exist before any crash, because the filter only creates the file and
      // never the folder.
      _ = Directory.CreateDirectory(_dumpFolder);
      _filter = OnNativeUnhandled;
      // The filter that was registered before is returned here and dropped, so this filter does
      // not chain to it.
      _ = SetUnhandledExceptionFilter(_filter);
      Trace.WriteLine("[NativeCrash] filtre kuruldu klasor=" + _dumpFolder);
    }
    catch (Exception ex)
    {
      Trace.WriteLine("[NativeCrash] kurulum hatasi: " + ex.Message);
    }
  }

  /// <summary>Yakalanmamış native istisna — minidump yaz, EXCEPTION_CONTINUE_SEARCH döndür (süreç kapanır).</summary>
  private static int OnNativeUnhandled(nint exceptionInfo)
  {
    try
    {
      // The process id, the UTC time to the second and TickCount together keep two dumps from
      // getting the same name.
      var path = Path.Combine(_dumpFolder,
        $"crash_{GetCurrentProcessId()}_{DateTime.UtcNow:yyyyMMdd_HHmmss}_{Environment.TickCount}.dmp");
      using var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
      var info = new MINIDUMP_EXCEPTION_INFORMATION
      {
        ThreadId = GetCurrentThreadId(),
        ExceptionPointers = exceptionInfo,
        ClientPointers = 0
      };
      // The result is ignored. A failed write can leave a zero-length file, which the next upload
      // pass deletes.
      _ = MiniDumpWriteDump(GetCurrentProcess(), GetCurrentProcessId(), fs.SafeFileHandle, MiniDumpType, ref info,
        IntPtr.Zero, IntPtr.Zero);
    }

    catch
    {
      /* dump yazılamazsa görmezden gel */
    }

    // The exception is passed on rather than handled, so writing the dump never keeps the process
    // running.
    return EXCEPTION_CONTINUE_SEARCH;
  }

  /// <summary>Önceki süreçlerden kalan dump dosyalarını Sentry'ye yükler; başarılı olanları siler, boş olanları atar.</summary>
  private static async Task ProcessPendingDumpsAsync()
  {
    try
    {
      if (!Directory.Exists(_dumpFolder))
      {
        return;
      }

      var dumps = Directory.GetFiles(_dumpFolder, "*.dmp");
      if (dumps.Length == 0)
      {
        return;
      }

      // The URL is built once for the whole pass. A malformed DSN throws here, the outer catch
      // ends the pass, and every dump stays for the next start.
      var url = BuildMinidumpUrl();
      // One client serves every upload, and each request may take up to 60 seconds.
      using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

      foreach (var dump in dumps)
      {
        try
        {
          var fileInfo = new FileInfo(dump);
          // A zero-length file has nothing to send, so it is deleted without being uploaded.
          if (fileInfo.Length == 0)
          {
            File.Delete(dump);
            continue;
          }

          using var content = new MultipartFormDataContent();
          var fileStream = File.OpenRead(dump);
          var streamContent = new StreamContent(fileStream);
          streamContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
          content.Add(streamContent, "upload_file_minidump", Path.GetFileName(dump));

          var eventJson = "{\"release\":\"" + Escape(_release) + "\",\"platform\":\"native\"," +
                          "\"tags\":{\"source\":\"native-minidump\",\"os\":\"windows\"}}";
          content.Add(new StringContent(eventJson), "sentry");

          var response = await http.PostAsync(url, content);
          // The read handle is closed before File.Delete, so this process's own open stream does
          // not block the delete.
          fileStream.Dispose();

          // On a failed status the file stays in place and is tried again on the next start.
          if (response.IsSuccessStatusCode)
          {
            File.Delete(dump);
            Trace.WriteLine("[NativeCrash] dokum yuklendi ve silindi: " + Path.GetFileName(dump));
          }
          else
          {
            Trace.WriteLine($"[NativeCrash] yukleme basarisiz ({(int)response.StatusCode}) {Path.GetFileName(dump)} — sonra tekrar");
          }
        }
        catch (Exception ex)
        {
          Trace.WriteLine("[NativeCrash] dokum yukleme hatasi (" + Path.GetFileName(dump) + "): " + ex.Message);
        }
      }
    }

    catch (Exception ex)
    {
      Trace.WriteLine("[NativeCrash] bekleyen dokum isleme hatasi: " + ex.Message);
    }
  }

  private static string BuildMinidumpUrl()
  {
    // DSN: https://<key>@o0.ingest.sentry.io/<projectId>
    var uri = new Uri(_dsn);
    return $"{uri.Scheme}://{uri.Host}/api/{uri.AbsolutePath.Trim('/')}/minidump/?sentry_key={uri.UserInfo}";
  }

  private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\"", "\\\"");

  /// <summary>
  /// StdCall matches the convention Windows uses to call the filter. The pointer argument is passed
  /// on unchanged as ExceptionPointers.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  private delegate int UnhandledExceptionFilterDelegate(nint exceptionInfo);

  /// <summary>
  /// The sequential layout keeps the fields in the order the native MiniDumpWriteDump parameter
  /// expects.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 4)]
  private struct MINIDUMP_EXCEPTION_INFORMATION
  {
    public uint ThreadId;
    public nint ExceptionPointers;
    public int ClientPointers;
  }
}
