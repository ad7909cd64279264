using System;

namespace GalriVio.Client.CommonLibrary.Diagnostics;

/// <summary>
/// Read when Initialize runs. Changing an instance after that has no effect until Initialize is
/// called again.
/// </summary>
public sealed class CrashLogOptions
{
    /// <summary>
    /// Sanitized before it is used as a folder name.
    /// </summary>
    public string ProductId { get; set; } = "Unknown";
    public string? ProductVersion { get; set; }
    public string FileName { get; set; } = "crash.log";

    /// <summary>Verilirse %LOCALAPPDATA%/Temp yerine dogrudan bu klasor kullanilir.</summary>
    public string? RootDirectory { get; set; }

    /// <summary>Log dosyasi bu boyutu asinca arsiv dosyalarina dondurulur
    /// (en eskisi silinir). 0 rotasyonu kapatir.</summary>
    public long MaxFileBytes { get; set; } = 1024 * 1024; // 1 mib

    /// <summary>
    /// Counts the current file plus its archives; values below 1 act as 1. The .first copy is not
    /// counted.
    /// </summary>
    public int MaxFileCount { get; set; } = 5;

    /// <summary>Ilk rotasyonda log dosyasi bir kez {name}.first{ext} olarak korunur.</summary>
    public bool PreserveFirstFile { get; set; } = true;

    /// <summary>Bos log dosyasina ilk yazimda ortam basligi basilir.</summary>
    public bool WriteEnvironmentHeader { get; set; } = true;

    /// <summary>Verilirse her girdi yazimdan once bu fonksiyondan gecirilir.</summary>
    public Func<string, string>? Redactor { get; set; }
}
