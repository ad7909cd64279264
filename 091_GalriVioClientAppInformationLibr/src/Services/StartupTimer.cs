using System.Diagnostics;

namespace GalriVio.Client.AppInformationLibrary.Services;

/// <summary>
/// Uygulama açılışı instrumentasyonu.
///
/// Bu kod her hassas noktaya zamanlı log basar ki sonraki optimizasyon
/// ölçümle yapılsın.
/// </summary>
public static class StartupTimer
{
    /// <summary>
    /// Starts on first use of the class, so all times are relative to that moment, not to process
    /// start.
    /// </summary>
    private static readonly Stopwatch _sw = Stopwatch.StartNew();
    private static long _lastCheckpointMs;

    public static void Log(string stage)
    {
        long elapsedMs = _sw.ElapsedMilliseconds;
        long deltaMs = elapsedMs - _lastCheckpointMs;
        // The last checkpoint is not locked, so concurrent calls may report overlapping deltas.
        _lastCheckpointMs = elapsedMs;

        string line = $"[STARTUP] {elapsedMs,6}ms (+{deltaMs,5}ms) | {stage}";
        Console.WriteLine(line);
        Trace.WriteLine(line);
    }
}
