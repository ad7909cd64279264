// Stands in for Microsoft.UI.Xaml.DependencyObject of WinUI 3: the base of every element, tied to the
// DispatcherQueue of the thread that made it.
using Microsoft.UI.Dispatching;

namespace Microsoft.UI.Xaml;

public class DependencyObject
{
    protected DependencyObject()
    {
        DispatcherQueue = DispatcherQueue.ForCurrentThread();
    }

    public DispatcherQueue DispatcherQueue { get; }
}
