// Stands in for Microsoft.UI.Xaml.Application of WinUI 3: the running app, the event that reports
// exceptions that UI work left unhandled, and Start, which runs the UI thread's message loop until Exit.
using Microsoft.UI.Dispatching;

namespace Microsoft.UI.Xaml;

public class Application
{
    public Application()
    {
        Current = this;
    }

    public static Application? Current { get; private set; }

    public event UnhandledExceptionEventHandler? UnhandledException;

    private static MessageLoop? _loop;

    /// <summary>
    /// Makes the calling thread the UI thread (its message loop, and its DispatcherQueue on that loop),
    /// lets the callback make the app, launches it, and runs the loop until Exit is called.
    /// </summary>
    public static void Start(ApplicationInitializationCallback callback)
    {
        var loop = new MessageLoop();
        _loop = loop;
        SynchronizationContext.SetSynchronizationContext(loop);
        DispatcherQueue.ForCurrentThread();
        loop.Post(_ =>
        {
            callback(new ApplicationInitializationCallbackParams());
            Current?.OnLaunched(new LaunchActivatedEventArgs(string.Join(' ', Environment.GetCommandLineArgs().Skip(1))));
        }, null);
        loop.Run();
    }

    /// <summary>Called once on the UI thread after the app is made.</summary>
    protected virtual void OnLaunched(LaunchActivatedEventArgs args)
    {
    }

    /// <summary>Ends the message loop that Start runs, so Start returns.</summary>
    public void Exit() => _loop?.Complete();

    /// <summary>Raised by the dispatcher queues when a work item throws.</summary>
    internal static void ReportUnhandled(Exception exception) =>
        Current?.UnhandledException?.Invoke(Current, new UnhandledExceptionEventArgs(exception));
}
