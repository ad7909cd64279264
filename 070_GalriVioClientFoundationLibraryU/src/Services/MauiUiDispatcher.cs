/*
 * Runs actions on the MAUI main thread: inline when the caller is already on it, otherwise through
 * MainThread.InvokeOnMainThreadAsync, retrying when that throws InvalidOperationException. Both
 * overloads share one rule: up to 20 attempts with a 250 ms pause after each of the first 19
 * failures, so a caller waits about 4.75 s before the twentieth failure reaches it.
 */
using System;
using System.Threading.Tasks;
using GalriVio.Client.CommonLibrary.Interfaces;
using Microsoft.Maui.ApplicationModel;

namespace GalriVio.Client.FoundationLibrary.UI.MAUI.Services;

public sealed class MauiUiDispatcher : IUiDispatcher
{
    /// <summary>Ana thread disindaysa true.</summary>
    public bool IsDispatchRequired => !MainThread.IsMainThread;

    public Task InvokeAsync(Action action) => DispatchWithRetryAsync(action);

    public Task InvokeAsync(Func<Task> action) => DispatchWithRetryAsync(action);
    
    private static async Task DispatchWithRetryAsync(Action action)
    {
        // On the main thread the action runs directly with no retry, and its exceptions go
        // straight to the caller.
        if (MainThread.IsMainThread)
        {
            action();
            return;
        }

        for (int attempt = 0; attempt < 20; attempt++)
        {
            try
            {
                await MainThread.InvokeOnMainThreadAsync(action);
                return;
            }
            catch (InvalidOperationException) when (attempt < 19)
            {
                // The filter swallows only attempts 0 to 18, so the loop cannot end silently.
                await Task.Delay(250);
            }
        }
    }

    private static async Task DispatchWithRetryAsync(Func<Task> action)
    {
        if (MainThread.IsMainThread)
        {
            await action();
            return;
        }

        // An InvalidOperationException thrown by the awaited action itself is also caught here, so
        // the action can run again.
        for (int attempt = 0; attempt < 20; attempt++)
        {
            try
            {
                await MainThread.InvokeOnMainThreadAsync(action);
                return;
            }
            catch (InvalidOperationException) when (attempt < 19)
            {
                await Task.Delay(250);
            }
        }
    }
}
