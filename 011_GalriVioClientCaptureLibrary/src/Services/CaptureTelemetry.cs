/*
 * Forwards camera fault events to a pluggable Sink with rate limiting. Each event is charged to a
 * budget key, either the name alone or the name plus a throttle key. A key allows at most
 * MaxPerProcess sends per process and one send per MinInterval. Events over budget are counted,
 * and the count rides on the next event that gets through as suppressedCount. With no sink, events
 * are dropped and one trace warning is written for the whole process. Sink and flush exceptions
 * are swallowed.
 */
namespace GalriVio.Client.CaptureLibrary.Services;

/// <summary>
/// Kamera arıza olayları için telemetri. Sink bağlanmamışsa olaylar düşer.
/// </summary>
public static class CaptureTelemetry
{
    /// <summary>Aynı anahtar için süreç başına gönderilecek en fazla olay sayısı.</summary>
    public const int MaxPerProcess = 5;

    /// <summary>Aynı anahtar için iki gönderim arası en az süre.</summary>
    public static readonly TimeSpan MinInterval = TimeSpan.FromMinutes(10);

    static readonly object Gate = new();
    /// <summary>
    /// Budgets are never removed, so each distinct key keeps its counts for the life of the
    /// process.
    /// </summary>
    static readonly Dictionary<string, Budget> Budgets = new(StringComparer.Ordinal);
    static int _unboundWarned;

    public static Action<string, (string Key, object? Value)[]>? Sink { get; set; }

    /// <summary>Bekleyen telemetriyi verilen süre içinde göndermek için çağrılır.</summary>
    public static Action<TimeSpan>? Flush { get; set; }

    /// <summary>Ad bazlı kota.</summary>
    public static bool Event(string name, params (string Key, object? Value)[] attributes) => Send(name, name, attributes);

    /// <summary>Ad ve anahtar bazlı kota.</summary>
    public static bool EventPerKey(string name, string throttleKey, params (string Key, object? Value)[] attributes) =>
        Send(name, name + "|" + throttleKey, attributes);

    static bool Send(string name, string budgetKey, (string Key, object? Value)[] attributes)
    {
        // The sink is read once, so a concurrent reassignment cannot change it between the null
        // check and the call.
        var sink = Sink;
        if (sink is null)
        {
            // Exchange returns 0 only to the first caller, so the warning is written once across
            // all threads.
            if (Interlocked.Exchange(ref _unboundWarned, 1) == 0)
            {
                System.Diagnostics.Trace.WriteLine("[TELEMETRY] CaptureTelemetry.Sink bağlı değil — kamera arıza olayları düşüyor (ilk: " + name + ")");
            }
            return false;
        }

        var suppressed = 0;

        lock (Gate)
        {
            if (!Budgets.TryGetValue(budgetKey, out var budget))
            {
                Budgets[budgetKey] = budget = new Budget();
            }

            var stamp = System.Diagnostics.Stopwatch.GetTimestamp();
            // For example, a first send is never in window. A second send 3 minutes later is
            // suppressed. After 5 sends, every later event for the key is suppressed.
            var inWindow = budget.Sent > 0 && System.Diagnostics.Stopwatch.GetElapsedTime(budget.LastSentTicks, stamp) < MinInterval;
            if (budget.Sent >= MaxPerProcess || inWindow)
            {
                budget.Suppressed++;
                return false;
            }

            budget.Sent++;
            budget.LastSentTicks = stamp;
            // The suppressed count is taken and reset inside the lock, so each suppressed event is
            // reported exactly once.
            suppressed = budget.Suppressed;
            budget.Suppressed = 0;
        }

        var attrs = attributes ?? [];
        if (suppressed > 0)
        {
            // Array.Resize makes a new, longer array, leaving the caller's array as it was. With 3
            // suppressed, the pair ("suppressedCount", 3) is appended.
            Array.Resize(ref attrs, attrs.Length + 1);
            attrs[^1] = ("suppressedCount", suppressed);
        }

        try
        {
            // The sink is called outside the lock, so a slow sink does not block other senders.
            sink(name, attrs);
        }
        catch
        {
            // Telemetri hatası akışı bozmaz.
        }
        // True means the budget allowed the send, even if the sink threw.
        return true;
    }

    public static void FlushNow(TimeSpan timeout)
    {
        try
        {
            Flush?.Invoke(timeout);
        }
        catch
        {
            // Telemetri hatası akışı bozmaz.
        }
    }

    sealed class Budget
    {
        public long LastSentTicks;
        public int Sent;
        public int Suppressed;
    }
}
