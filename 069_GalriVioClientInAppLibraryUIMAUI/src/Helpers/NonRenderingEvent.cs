/*
 * Wraps a callback so that Blazor runs it without re-rendering the component. The delegate's
 * target is a receiver that implements IHandleEvent, so Blazor sends the event to that receiver
 * instead of to the component.
 */
using Microsoft.AspNetCore.Components;

namespace GalriVio.Client.InAppLibrary.UI.MAUI.Helpers;

public static class NonRenderingEvent
{
    public static Action Wrap(Action callback)
        => new SyncReceiver(callback).Invoke;

    public static Action<TArg> Wrap<TArg>(Action<TArg> callback)
        => new SyncReceiver<TArg>(callback).Invoke;

    private abstract class ReceiverBase : IHandleEvent
    {
        /// <summary>
        /// This only runs the work item and does not call StateHasChanged afterwards, so no render
        /// follows the event.
        /// </summary>
        public Task HandleEventAsync(EventCallbackWorkItem item, object? arg)
            => item.InvokeAsync(arg);
    }

    private sealed class SyncReceiver(Action callback) : ReceiverBase
    {
        public void Invoke() => callback();
    }

    private sealed class SyncReceiver<TArg>(Action<TArg> callback) : ReceiverBase
    {
        public void Invoke(TArg arg) => callback(arg);
    }
}
