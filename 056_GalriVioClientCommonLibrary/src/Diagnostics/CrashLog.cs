using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GalriVio.Client.CommonLibrary.Diagnostics;

/// <summary>
/// Bagimliligi olmayan, best-effort calisan duz metin crash log altyapisi.
///
/// - Log duz metin dosyasidir; bos dosyaya ilk yazimda ortam basligi basilir.
/// - Her girdi zaman damgali bir bloktur ve exception zincirini tam yiginiyla icerir.
/// - Dosya boyut sinirini asinca arsiv dosyalarina dondurulur; istenirse ilk
///   dosya ayrica korunur.
/// - Tercih edilen klasore yazilamazsa gecici klasore dusulur.
/// - Log yolunda olusan hatalar uygulamaya yayilmaz.
/// </summary>
public static class CrashLog
{
    /// <summary>Log bicim surumu; baslikta basilir.</summary>
    public const int FormatVersion = 1;

    /// <summary>
    /// Gate guards every static field below; all reads and writes of the shared state go through
    /// it.
    /// </summary>
    private static readonly object Gate = new();

    private static CrashLogOptions _options = new();
    private static bool _initialized;
    private static bool _fellBackToTemp;
    private static string _directory = string.Empty;
    private static string _filePath = string.Empty;

    /// <summary>
    /// Reading the path starts default initialization if Initialize was never called. After a
    /// fallback it returns the Temp path.
    /// </summary>
    public static string CurrentPath
    {
        get
        {
            EnsureInitialized();
            return _filePath;
        }
    }

    public static string CurrentDirectory
    {
        get
        {
            EnsureInitialized();
            return _directory;
        }
    }

    public static bool IsInitialized
    {
        get
        {
            lock (Gate)
                return _initialized;
        }
    }

    public static bool FellBackToTemp
    {
        get
        {
            lock (Gate)
                return _fellBackToTemp;
        }
    }

    /// <summary>
    /// Tek ek: <paramref name="productId"/> kullanildiginda log
    /// %LOCALAPPDATA%\GalriVio\&lt;productId&gt;\logs\crash.log olur.
    /// </summary>
    public static void Initialize(string productId, string? productVersion = null)
    {
        // Convenience overload. Only ProductId and ProductVersion are set; everything else keeps
        // its CrashLogOptions default.
        Initialize(new CrashLogOptions { ProductId = productId, ProductVersion = productVersion });
    }

    /// <summary>
    /// Ilk yazimdan once bir kez cagrilir; tekrar cagri konfigurasyonu gunceller.
    /// Cagrilmamissa ilk yazim varsayilan seceneklerle otomatik baslatilir.
    /// </summary>
    public static void Initialize(CrashLogOptions? options = null)
    {
        lock (Gate)
        {
            _options = options ?? new CrashLogOptions();
            // Re-initializing clears the fallback flag, so the next write tries the preferred
            // folder again.
            _fellBackToTemp = false;
            // The folder is only resolved here. It is created on the first write, in AppendCore.
            _directory = ResolveDirectory(_options);
            _filePath = Path.Combine(_directory, _options.FileName);
            _initialized = true;
        }
    }

    /// <summary>
    /// Bir exception'i (varsa ic ice zincirini tam yiginiyla), yazan kaynagin adi
    /// (<paramref name="source"/>) ve opsiyonel serbest metin (<paramref name="note"/>)
    /// ile crash log dosyasina yazar. Redactor tanimliysa girdi yazimdan once ondan gecer.
    /// </summary>
    public static void Write(string source, Exception? exception = null, string? note = null)
    {
        try
        {
            // The entry is built and redacted before the lock is taken, so only file I/O is
            // serialized.
            EnsureInitialized();
            var entry = BuildEntry(source, exception, note);
            // If the redactor throws, the catch below swallows it and the entry is lost.
            if (_options.Redactor != null)
                entry = _options.Redactor(entry);

            lock (Gate)
                AppendWithFallback(entry);
        }
        catch
        {
            // kasitli: crash logging kendi crash'ini yayiyorsa hicbir yere
            // gosterecek yerimiz kalmaz. Best-effort â€” sessizce yutulur.
        }
    }

    /// <summary>Yazilmis log dosyalarini en yeni degisiklik zamanindan eskiye doner.</summary>
    public static IReadOnlyList<string> GetLogFiles()
    {
        try
        {
            EnsureInitialized();
            var files = new List<string>();
            lock (Gate)
            {
                if (File.Exists(_filePath))
                    files.Add(_filePath);

                // Archive indices run from 1 to MaxFileCount-1. With the default of 5, these are
                // crash.1.log through crash.4.log.
                for (var i = 1; i < Math.Max(_options.MaxFileCount, 1); i++)
                {
                    var archive = BuildArchivePath(i);
                    if (File.Exists(archive))
                        files.Add(archive);
                }

                var first = BuildFirstFilePath();
                if (File.Exists(first))
                    files.Add(first);
            }

            // Files are ordered by last write time, not by index. The .first file usually sorts
            // last.
            return files
                .OrderByDescending(f => new FileInfo(f).LastWriteTimeUtc)
                .ToList();
        }
        catch
        {
            return Array.Empty<string>();
        }
    }

    /// <summary>
    /// Log dosyalarinin icerigini en gunceliyle baslayarak en fazla
    /// <paramref name="maxFiles"/> dosya icin tek metinde birlestirir.
    /// </summary>
    public static string ReadAll(int maxFiles = 1)
    {
        try
        {
            var sb = new StringBuilder();
            var read = 0;
            foreach (var file in GetLogFiles())
            {
                // Post-increment: the first file is read when read is 0. A maxFiles of 0 or less
                // reads nothing.
                if (read++ >= maxFiles) break;

                sb.AppendLine($"----- {file} -----");
                // FileShare.ReadWrite lets the file be read while another handle has it open for
                // writing.
                using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using var reader = new StreamReader(stream);
                sb.AppendLine(reader.ReadToEnd());
            }
            return sb.ToString();
        }
        catch (Exception ex)
        {
            // A failed read comes back as text instead of being thrown to the caller.
            return $"[log okunamadi] {ex.GetType().Name}: {ex.Message}";
        }
    }

    private static void EnsureInitialized()
    {
        lock (Gate)
        {
            // The flag is checked and Initialize runs under the same lock (it re-enters it), so a
            // concurrent explicit Initialize is never overwritten. The fallback is default options,
            // so ProductId is "Unknown".
            if (!_initialized) Initialize();
        }
    }

    private static void AppendWithFallback(string entry)
    {
        try
        {
            // Temp fallback happens only once per initialization. Later failures go up to the
            // catch in Write and are swallowed there.
            AppendCore(entry);
        }
        catch (Exception ex) when (!_fellBackToTemp
            && (ex is IOException or UnauthorizedAccessException or NotSupportedException))
        {
            // Tercih edilen klasore yazilamadiysa Temp altina dusulur ve
            // bu durum bir log girdisiyle not edilir.
            _fellBackToTemp = true;
            // RootDirectory is ignored here too. The Temp path has no "logs" segment, the same as
            // in ResolveDirectory.
            _directory = Path.Combine(Path.GetTempPath(), "GalriVio", SanitizeSegment(_options.ProductId));
            _filePath = Path.Combine(_directory, _options.FileName);

            // The flag is set before this write, so a new Temp file also gets the fallback line in
            // its header. The note and the entry go out in a single append.
            var note = BuildEntry(
                "CrashLog",
                ex,
                "[uyari] tercih edilen yola yazilamadi, gecici klasore dusuldu");
            try
            {
                AppendCore($"{note}{entry}");
            }
            catch
            {
                // kasitli: Temp altinda da yazilamadiysa denenecek baska yer yok.
            }
        }
    }

    private static void AppendCore(string entry)
    {
        Directory.CreateDirectory(_directory);
        // The size check adds the entry's character count. UTF-8 output of non-ASCII text, and the
        // header, can add more bytes than that.
        RotateIfNeeded(entry.Length);

        // Baslik YALNIZCA dosya bossa yazilir.
        if (_options.WriteEnvironmentHeader && !HasContent(_filePath))
            File.AppendAllText(_filePath, BuildEnvironmentHeader(), Encoding.UTF8);

        File.AppendAllText(_filePath, entry, Encoding.UTF8);
    }

    private static bool HasContent(string path)
    {
        var info = new FileInfo(path);
        // A missing file and a zero-length file both count as empty.
        return info.Exists && info.Length > 0;
    }

    private static void RotateIfNeeded(int incomingLength)
    {
        // Any value of 0 or less turns rotation off.
        if (_options.MaxFileBytes <= 0) return;

        var current = new FileInfo(_filePath);
        // Example: a 1,048,000-byte file plus a 1,000-character entry is 1,049,000, which exceeds
        // 1,048,576, so rotation happens. A missing file is never rotated, so one oversized entry
        // still gets written.
        if (!current.Exists || current.Length + incomingLength <= _options.MaxFileBytes)
            return;

        // Ilk dosya, henuz yoksa, bir kez {name}.first{ext} olarak korunur.
        if (_options.PreserveFirstFile)
        {
            // The copy is made only once. It is not counted in MaxFileCount and is never deleted
            // here.
            var first = BuildFirstFilePath();
            if (!File.Exists(first))
                File.Copy(_filePath, first);
        }

        var count = Math.Max(_options.MaxFileCount, 1);
        // With a single allowed file, the full log is simply deleted and no archive is kept.
        if (count == 1)
        {
            File.Delete(_filePath);
            return;
        }

        // File.Move throws if the destination exists, so the highest slot is freed first.
        var oldest = BuildArchivePath(count - 1);
        if (File.Exists(oldest))
            File.Delete(oldest);

        // Shifting from the top down avoids overwriting. With count 5: delete .4, move .3 to .4,
        // .2 to .3, .1 to .2, then move the current file to .1.
        for (var i = count - 2; i >= 1; i--)
        {
            var from = BuildArchivePath(i);
            if (File.Exists(from))
                File.Move(from, BuildArchivePath(i + 1));
        }

        File.Move(_filePath, BuildArchivePath(1));
    }

    /// <summary>
    /// Example: "crash.log" with index 2 gives "crash.2.log". A name without an extension gives
    /// "crash.2".
    /// </summary>
    private static string BuildArchivePath(int index)
    {
        var name = Path.GetFileNameWithoutExtension(_options.FileName);
        var ext = Path.GetExtension(_options.FileName);
        return Path.Combine(_directory, $"{name}.{index}{ext}");
    }

    private static string BuildFirstFilePath()
    {
        var name = Path.GetFileNameWithoutExtension(_options.FileName);
        var ext = Path.GetExtension(_options.FileName);
        return Path.Combine(_directory, $"{name}.first{ext}");
    }

    private static string BuildEntry(string source, Exception? exception, string? note)
    {
        var sb = new StringBuilder();
        sb.AppendLine(new string('=', 78));
        // Local time with offset, so entries from different time zones can still be ordered.
        sb.AppendLine($"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff zzz}  [{source}]");

        if (!string.IsNullOrWhiteSpace(note))
            sb.AppendLine(note);

        var current = exception;
        var depth = 0;
        // Only the InnerException chain is followed. For an AggregateException that is just its
        // first inner exception.
        while (current != null)
        {
            // Depth 0 is labelled "exception"; deeper levels are "inner #1", "inner #2" and so on.
            sb.AppendLine($"--- {(depth == 0 ? "exception" : $"inner #{depth}")}: {current.GetType().FullName}");
            sb.AppendLine(current.Message);
            // StackTrace is null for an exception that was created but never thrown.
            if (!string.IsNullOrWhiteSpace(current.StackTrace))
                sb.AppendLine(current.StackTrace);

            current = current.InnerException;
            depth++;
        }

        return sb.ToString();
    }

    private static string BuildEnvironmentHeader()
    {
        var sb = new StringBuilder();
        sb.AppendLine(new string('#', 78));
        sb.AppendLine("# GalriVio crash log");
        sb.AppendLine($"# log-format : {FormatVersion}");
        sb.AppendLine($"# urun       : {_options.ProductId} {ResolveVersion()}");
        sb.AppendLine($"# log yolu   : {_filePath}");
        sb.AppendLine($"# paketleme  : {(AppPackaging.IsPackaged ? "packaged (" + AppPackaging.PackageFullName + ")" : "unpackaged")}");
        sb.AppendLine($"# runtime    : {System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription}");
        sb.AppendLine($"# OS         : {System.Runtime.InteropServices.RuntimeInformation.OSDescription} ({System.Runtime.InteropServices.RuntimeInformation.OSArchitecture})");
        sb.AppendLine($"# cihaz      : {SafeMachineName()}");
        sb.AppendLine($"# baslangic  : {DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff zzz}");
        if (_fellBackToTemp)
            sb.AppendLine("# not        : tercih edilen klasore yazilamadi, gecici klasore dusuldu");
        sb.AppendLine(new string('#', 78));
        return sb.ToString();
    }

    private static string ResolveVersion()
    {
        // An explicit ProductVersion wins over the entry assembly version.
        if (!string.IsNullOrWhiteSpace(_options.ProductVersion))
            return _options.ProductVersion!;

        try
        {
            // GetEntryAssembly can return null, for example under an unmanaged host.
            return System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "surum bilinmiyor";
        }
        catch
        {
            return "surum bilinmiyor";
        }
    }

    private static string SafeMachineName()
    {
        try
        {
            return Environment.MachineName;
        }
        catch
        {
            return "bilinmiyor";
        }
    }

    /// <summary>
    /// Secenek -> %LOCALAPPDATA% -> Temp siralamasiyla cozulur.
    /// </summary>
    private static string ResolveDirectory(CrashLogOptions options)
    {
        // RootDirectory is used exactly as given: no product segment and no sanitizing.
        if (!string.IsNullOrWhiteSpace(options.RootDirectory))
            return options.RootDirectory!;

        var safeProduct = SanitizeSegment(options.ProductId);
        try
        {
            var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // An empty LocalApplicationData path falls through to Temp.
            if (!string.IsNullOrWhiteSpace(local))
                return Path.Combine(local, "GalriVio", safeProduct, "logs");
        }
        catch
        {
            // siradaki fallback
        }

        return Path.Combine(Path.GetTempPath(), "GalriVio", safeProduct);
    }

    /// <summary>
    /// Null or whitespace becomes "Unknown". Invalid file-name characters become '_', so "A/B"
    /// becomes "A_B".
    /// </summary>
    private static string SanitizeSegment(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "Unknown";

        var invalid = Path.GetInvalidFileNameChars();
        var buffer = new StringBuilder(value.Length);
        foreach (var ch in value)
            buffer.Append(Array.IndexOf(invalid, ch) >= 0 ? '_' : ch);
        return buffer.ToString();
    }
}
