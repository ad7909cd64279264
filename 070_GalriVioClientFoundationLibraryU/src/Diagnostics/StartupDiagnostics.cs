using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using System.Threading.Tasks;
using GalriVio.Client.AppInformationLibrary.Diagnostics;
using Microsoft.Maui.Devices;
#if WINDOWS10_0_19041_0_OR_GREATER
using Microsoft.UI.Xaml;
#endif
using UnhandledExceptionEventArgs = System.UnhandledExceptionEventArgs;

namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Diagnostics;

public static class StartupDiagnostics
{
    private static readonly object Gate = new();
    private static string _logPath = string.Empty;
    private static string _productName = "App";
    private static string _appIdentifier = "";
    private static bool _installed;
    private static bool _fellBackToTemp;
    public const long MaxLogBytes = 5 * 1024 * 1024;
    private const int AppModelErrorNoPackage = 15700;
    private const int ErrorInsufficientBuffer = 122;

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, System.Text.StringBuilder? packageFullName);

    public static string LogPath => _logPath;
    
    public static Action<Exception, string>? CrashSink { get; set; }

    private static string ResolvePreferredLogPath()
    {
        try
        {
            const string productName = "GalriVio";
            
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (!string.IsNullOrWhiteSpace(localAppData))
                return Path.Combine(localAppData, productName, _productName, "logs", 
                    "startup-crash.log");
        }
        catch
        {
        }

        return TempLogPath();
    }


    private static string TempLogPath() =>
        Path.Combine(Path.GetTempPath(), 
            "GalriVio", $"{_productName}-startup-crash.log");

    public static void Install(string productName, string appIdentifier,
        bool captureTrace = false, bool pumpUnobservedExceptions = false)
    {
        lock (Gate)
        {
            if (_installed) return;
            _installed = true;
            if (!string.IsNullOrWhiteSpace(productName)) _productName = productName;
            _appIdentifier = appIdentifier ?? "";
            _logPath = ResolvePreferredLogPath();

            var logDir = Path.GetDirectoryName(_logPath);

            if (!string.IsNullOrEmpty(logDir) && _logPath != TempLogPath())
            {
                DebugFileSink.PreferredDirectory = logDir;
            }

            if (captureTrace || DebugFileSink.IsReleaseLogEnabledOnDevice())
            {
                var fileDir = logDir;
                
                if (!string.IsNullOrEmpty(fileDir) && _logPath != TempLogPath())
                    DebugFileSink.InstallInDirectory(fileDir);
                else
                    DebugFileSink.Install(_productName);
                AppDomain.CurrentDomain.ProcessExit += (_, _) => SafeFlush();
            }

            AppDomain.CurrentDomain.UnhandledException += OnDomainUnhandled;

            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, e) =>
            {
                Report("TaskScheduler.UnobservedTaskException", e.Exception);
                e.SetObserved();
            };
            
            if (pumpUnobservedExceptions) StartUnobservedExceptionPump();

            var handlerNote = "yok (Windows disi)";
#if WINDOWS10_0_19041_0_OR_GREATER
            var application = Application.Current;
            if (application is not null)
            {
                application.UnhandledException += (_, e) =>
                {
                    Report("WinUI.Application.UnhandledException", e.Exception);
                };
                handlerNote = "KURULDU";
            }
            else
            {
                handlerNote = "KURULAMADI (Application.Current null)";
            }
#endif

            Write("Install", null, BuildEnvironmentHeader(handlerNote, captureTrace));
        }
    }

    private static void Report(string source, Exception? ex)
    {
        Write(source, ex);
        var sink = CrashSink;
        if (sink is null) return;
        try { sink(ex!, source); }
        catch (Exception sinkEx) { Write("CrashSink", sinkEx, $"kanca firlatti (kaynak: {source}); kayit yalniz dosyada"); }
    }

    private static void SafeFlush()
    {
        try { System.Diagnostics.Trace.Flush(); } catch { /* exit yolunda kayitsizlik yutulur */ }
    }

    private static void StartUnobservedExceptionPump() =>
        Task.Run(async () =>
        {
            while (true)
            {
                await Task.Delay(TimeSpan.FromSeconds(3)).ConfigureAwait(false);
                try { GC.Collect(); GC.WaitForPendingFinalizers(); } catch { /* her iki bicimde de pompa suruyor */ }
            }
        });

    private static string BuildEnvironmentHeader(string winUiHandlerNote, bool captureTrace)
    {
        var sb = new StringBuilder();
        sb.AppendLine("teshis kuruldu");
        sb.AppendLine($"  log yolu   : {_logPath}");
        sb.AppendLine($"  trace log  : {(captureTrace ? DebugFileSink.LogPath ?? "kurulamadi" : "kapali")}");
        sb.AppendLine($"  paketleme  : {DetectPackaging()}");
        sb.AppendLine($"  urun       : {_productName} ({_appIdentifier})");
        try
        {
            sb.AppendLine($"  surum      : {AppInfo.Current.VersionString} (build {AppInfo.Current.BuildString})");
            sb.AppendLine($"  cihaz      : {DeviceInfo.Current.Name} / {DeviceInfo.Current.Model} / {DeviceInfo.Current.Idiom}");
        }
        catch (Exception ex)
        {
            sb.AppendLine($"  surum/cihaz: okunamadi ({ex.GetType().Name})");
        }

        sb.AppendLine($"  TFM/runtime: {RuntimeInformation.FrameworkDescription}");
        sb.AppendLine($"  OS         : {RuntimeInformation.OSDescription} " +
                      $"({RuntimeInformation.OSArchitecture})");
        sb.AppendLine($"  WinUI hnd. : {winUiHandlerNote}");
        return sb.ToString().TrimEnd();
    }

    private static string DetectPackaging()
    {
        try
        {
            int length = 0;
            var first = GetCurrentPackageFullName(ref length, null);
            if (first == AppModelErrorNoPackage)
                return "unpackaged";
            if (first == 0 || first == ErrorInsufficientBuffer)
            {
                var sb = new StringBuilder(length);
                var second = GetCurrentPackageFullName(ref length, sb);
                return second == 0 ? $"MSIX packaged ({sb})" : "MSIX packaged (ad okunamadi)";
            }
            return $"bilinmiyor (GetCurrentPackageFullName={first})";
        }
        catch (Exception ex)
        {
            return "tespit edilemedi (" + ex.GetType().Name + ")";
        }
    }


    private static void OnDomainUnhandled(object? sender, UnhandledExceptionEventArgs e)
    {
        Report("AppDomain.UnhandledException", e.ExceptionObject as Exception);
        SafeFlush();
    }

    public static void Write(string source, Exception? ex, string? note = null)
    {
        try
        {
            var sb = new StringBuilder();
            sb.AppendLine(new string('=', 78));
            sb.AppendLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}  [{source}]");
            if (note is not null) sb.AppendLine(note);

            var depth = 0;
            for (var current = ex; current is not null; current = current.InnerException, depth++)
            {
                sb.AppendLine($"--- {(depth == 0 ? "exception" : $"inner #{depth}")}: {current.GetType().FullName}");
                sb.AppendLine(current.Message);
                if (!string.IsNullOrWhiteSpace(current.StackTrace))
                    sb.AppendLine(current.StackTrace);
            }

            lock (Gate) Append(sb.ToString());
        }
        catch
        {
        }
    }

    private static void Append(string text)
    {
        if (string.IsNullOrEmpty(_logPath))
            _logPath = ResolvePreferredLogPath();

        try
        {
            WriteTo(_logPath, text);
        }
        catch when (!_fellBackToTemp)
        {
            _fellBackToTemp = true;
            _logPath = TempLogPath();
            try
            {
                WriteTo(_logPath, "[uyari] tercih edilen log yoluna yazilamadi, temp'e dusuldu" + Environment.NewLine + text);
            }
            catch
            {
            }
        }
    }

    private static void WriteTo(string path, string text)
    {
        var directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory))
            Directory.CreateDirectory(directory);
        RotateIfNeeded(path);
        File.AppendAllText(path, text);
    }

    private static void RotateIfNeeded(string path)
    {
        try
        {
            var file = new FileInfo(path);
            if (!file.Exists || file.Length < MaxLogBytes) return;
            File.Move(path, path + ".1", overwrite: true);
        }
        catch
        {
        }
    }
}

public sealed class FileLoggerProvider : ILoggerProvider
{
    private readonly LogLevel _minLevel;

    public FileLoggerProvider(LogLevel minLevel = LogLevel.Warning)
    {
        _minLevel = minLevel;
    }

    public ILogger CreateLogger(string categoryName) => new FileLogger(categoryName, _minLevel);

    public void Dispose()
    {
    }

    private sealed class FileLogger : ILogger
    {
        private readonly string _category;
        private readonly LogLevel _minLevel;

        public FileLogger(string category, LogLevel minLevel)
        {
            _category = category;
            _minLevel = minLevel;
        }

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel >= _minLevel;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
            Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;

            StartupDiagnostics.Write($"{logLevel} {_category}", exception, formatter(state, exception));
        }
    }
}
