// The UI thread's message loop of the stand-in host (WinUI runs one inside Application.Start): work posted
// to it runs one item at a time on the thread that runs the loop, until the loop is completed.
using System.Collections.Concurrent;

namespace Microsoft.UI.Dispatching;

internal sealed class MessageLoop : SynchronizationContext
{
    private readonly BlockingCollection<(SendOrPostCallback Callback, object? State)> _work = new();
    private Thread? _thread;

    public override void Post(SendOrPostCallback d, object? state)
    {
        // Work posted after the loop has ended is dropped, as on a closed WinUI queue.
        try { _work.Add((d, state)); }
        catch (InvalidOperationException) { }
    }

    public override void Send(SendOrPostCallback d, object? state)
    {
        if (Thread.CurrentThread == _thread)
        {
            d(state);
            return;
        }
        using var done = new ManualResetEventSlim();
        Exception? error = null;
        Post(_ =>
        {
            try { d(state); }
            catch (Exception ex) { error = ex; }
            finally { done.Set(); }
        }, null);
        done.Wait();
        if (error is not null) throw error;
    }

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Runs the posted work on the calling thread until Complete is called.</summary>
    public void Run()
    {
        _thread = Thread.CurrentThread;
        foreach (var (callback, state) in _work.GetConsumingEnumerable())
            callback(state);
    }

    /// <summary>Ends the loop once the work already posted has run.</summary>
    public void Complete() => _work.CompleteAdding();
}
