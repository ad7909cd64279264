// Stands in for the internal MauiDispatcher of the MAUI Blazor package: the Blazor Dispatcher that runs work on the
// view's MAUI dispatcher.
using Microsoft.Maui.Dispatching;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

/// <summary>
/// Runs each work item at once when the MAUI dispatcher reports no dispatch is needed, otherwise
/// through its DispatchAsync, and passes any exception to OnUnhandledException as non-terminating
/// before rethrowing it to the caller.
/// </summary>
internal sealed class MauiDispatcher : Dispatcher
{
    private readonly IDispatcher _dispatcher;

    public MauiDispatcher(IDispatcher dispatcher)
    {
        _dispatcher = dispatcher;
    }

    public override bool CheckAccess() => !_dispatcher.IsDispatchRequired;

    public override async Task InvokeAsync(Action workItem)
    {
        try
        {
            if (CheckAccess()) workItem();
            else await _dispatcher.DispatchAsync(workItem);
        }
        catch (Exception ex)
        {
            OnUnhandledException(new UnhandledExceptionEventArgs(ex, isTerminating: false));
            throw;
        }
    }

    public override async Task InvokeAsync(Func<Task> workItem)
    {
        try
        {
            if (CheckAccess()) await workItem();
            else await _dispatcher.DispatchAsync(workItem);
        }
        catch (Exception ex)
        {
            OnUnhandledException(new UnhandledExceptionEventArgs(ex, isTerminating: false));
            throw;
        }
    }

    public override async Task<TResult> InvokeAsync<TResult>(Func<TResult> workItem)
    {
        try
        {
            return CheckAccess() ? workItem() : await _dispatcher.DispatchAsync(workItem);
        }
        catch (Exception ex)
        {
            OnUnhandledException(new UnhandledExceptionEventArgs(ex, isTerminating: false));
            throw;
        }
    }

    public override async Task<TResult> InvokeAsync<TResult>(Func<Task<TResult>> workItem)
    {
        try
        {
            return CheckAccess() ? await workItem() : await _dispatcher.DispatchAsync(workItem);
        }
        catch (Exception ex)
        {
            OnUnhandledException(new UnhandledExceptionEventArgs(ex, isTerminating: false));
            throw;
        }
    }
}
