using System;
using System.Collections.Concurrent;

namespace GalriVio.Client.CaptureLibrary.GoProLibrary.Services;

/// <summary>
/// Static diagnostic log for GoPro BLE/Wi-Fi events.
/// Use <see cref="GoProLog.Log"/> from all GoPro services; lines are timestamped
/// and stored in <see cref="GoProLogRingBuffer"/>.
/// </summary>
public static class GoProLog
{
    public static void Log(string message)
    {
        // The timestamp is local time with milliseconds, taken when Log is called.
        GoProLogRingBuffer.Add($"[{DateTime.Now:HH:mm:ss.fff}] {message}");
    }

    /// <summary>
    /// Logs an exception with message and type for diagnostics.
    /// </summary>
    public static void LogError(string message, Exception ex)
    {
        // Only the exception's short type name and message are recorded, with no stack trace.
        Log($"{message} — {ex.GetType().Name}: {ex.Message}");
    }

    /// <summary>
    /// Session start banner with machine name and OS version.
    /// </summary>
    public static void LogSessionStart()
    {
        Log("========== GOPRO SESSION START ==========");
        Log("Machine: " + Environment.MachineName);
        Log("OS: " + Environment.OSVersion.ToString());
    }
}
