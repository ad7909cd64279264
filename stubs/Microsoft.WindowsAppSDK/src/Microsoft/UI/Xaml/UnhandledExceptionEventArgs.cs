// Stands in for Microsoft.UI.Xaml.UnhandledExceptionEventArgs of WinUI 3: the exception that UI work
// left unhandled.
namespace Microsoft.UI.Xaml;

public sealed class UnhandledExceptionEventArgs
{
    internal UnhandledExceptionEventArgs(Exception exception)
    {
        Exception = exception;
    }

    public Exception Exception { get; }
}
