/*
 * Tells whether dispatch is required, and invokes synchronous or async actions as awaitable tasks.
 */
using System;
using System.Threading.Tasks;

namespace GalriVio.Client.CommonLibrary.Interfaces;

public interface IUiDispatcher
{
    bool IsDispatchRequired { get; }
    Task InvokeAsync(Action action);
    Task InvokeAsync(Func<Task> action);
}
