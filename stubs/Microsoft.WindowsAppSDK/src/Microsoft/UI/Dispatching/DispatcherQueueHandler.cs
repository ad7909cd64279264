// Stands in for Microsoft.UI.Dispatching.DispatcherQueueHandler of the Windows App SDK: a work item for a
// DispatcherQueue.
namespace Microsoft.UI.Dispatching;

public delegate void DispatcherQueueHandler();
