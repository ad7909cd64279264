/*
 * Runs dispatcher work inline on the calling thread, with no marshaling.
 */
using System;
using System.Threading.Tasks;
using GalriVio.Client.CommonLibrary.Interfaces;

namespace GalriVio.Client.CommonLibrary.Services;

/// <summary>
/// <see cref="IUiDispatcher"/> icin no-op uygulama.
/// </summary>
public sealed class DirectDispatcher : IUiDispatcher
{
    public bool IsDispatchRequired => false;

    public Task InvokeAsync(Action action)
    {
        // Exceptions thrown by the action reach the caller directly and are not captured in a
        // task.
        action();
        return Task.CompletedTask;
    }

    public Task InvokeAsync(Func<Task> action)
    {
        // The action's own task is returned as it is.
        return action();
    }
}
