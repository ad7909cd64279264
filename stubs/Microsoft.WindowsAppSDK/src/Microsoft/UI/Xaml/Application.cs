// Stands in for Microsoft.UI.Xaml.Application of WinUI 3: the running app, and the event that reports
// exceptions that UI work left unhandled.
namespace Microsoft.UI.Xaml;

public class Application
{
    public Application()
    {
        Current = this;
    }

    public static Application? Current { get; private set; }

    public event UnhandledExceptionEventHandler? UnhandledException;

    /// <summary>Raised by the dispatcher queues when a work item throws.</summary>
    internal static void ReportUnhandled(Exception exception) =>
        Current?.UnhandledException?.Invoke(Current, new UnhandledExceptionEventArgs(exception));
}
