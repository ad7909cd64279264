using System.Diagnostics;

namespace GalriVio.Client.LocalDatabaseLibrary.Repositories;

/// <summary>
/// Per-thread outermost-exit queue for repository change events. Events posted inside an
/// Enter/Exit scope are held back and raised when the outermost Exit is reached.
/// Private to the assembly.
/// </summary>
internal static class DeferredRepositoryEvents
{
    /// <summary>
    /// ThreadStatic gives each thread its own depth and queue, so a scope open on one thread never
    /// holds back events posted on another.
    /// </summary>
    [ThreadStatic]
    private static int t_depth;

    [ThreadStatic]
    private static List<Action>? t_queue;

    public static void Enter() => t_depth++;

    public static void Exit()
    {
        // Only the outermost Exit, which brings the depth back to zero, flushes the queue, so
        // every Exit must pair with an Enter.
        if (--t_depth == 0)
            Flush();
    }

    /// <summary>
    /// Posts an event raise: deferred until the outermost Exit when within an
    /// Enter scope, otherwise raised synchronously.
    /// </summary>
    public static void Post(Delegate handler, Action raise)
    {
        // Each raise is wrapped so that one failing handler cannot stop the others.
        Action raiseNow = () => Invoke(handler, raise);

        if (t_depth > 0)
            (t_queue ??= new List<Action>()).Add(raiseNow);
        else
            raiseNow();
    }

    private static void Flush()
    {
        // Handlers may queue more events while the flush runs, so it loops until the queue stays
        // empty.
        for (;;)
        {
            if (t_queue is not { Count: > 0 })
                break;

            // The snapshot is taken before clearing, so items added during this pass wait for the
            // next pass.
            Action[] items = t_queue.ToArray();
            t_queue.Clear();

            foreach (Action item in items)
                item();
        }
    }

    private static void Invoke(Delegate handler, Action raise)
    {
        try
        {
            raise();
        }
        catch (Exception ex)
        {
            // Log-and-continue. A handler exception here must not abort the triggering operation
            // and must not skip the other queued events. Per-handler-method occurrence counts let
            // genuine bugs in a consumer's handler surface in the trace log without crashing the app.
            string key = DescribeHandler(handler);
            // Counts are shared across threads. Only the first failure logs the full exception;
            // later failures log the type and message.
            int count = s_failureCounts.AddOrUpdate(key, 1, (_, c) => c + 1);

            if (count == 1)
            {
                Trace.WriteLine($"[LocalDatabaseService] repository event handler {key} threw (first time): {ex}");
            }
            else
            {
                Trace.WriteLine(
                    $"[LocalDatabaseService] repository event handler {key} threw again (count={count}): {ex.GetType().Name}: {ex.Message}");
            }
        }
    }

    private static string DescribeHandler(Delegate handler)
    {
        Type? type = handler.Method.DeclaringType;
        // Overloads with the same name share one count.
        return type?.FullName + "." + handler.Method.Name;
    }

    /// <summary>
    /// Per-handler-method throw count, observable from unit tests to assert log-and-continue
    /// behavior. Not part of the public API (the class is already internal to the assembly).
    /// </summary>
    internal static int FailureCount(Delegate handler)
    {
        return s_failureCounts.TryGetValue(DescribeHandler(handler), out int count) ? count : 0;
    }

    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, int> s_failureCounts = new();
}
