// Stands in for System.WindowsRuntimeSystemExtensions of the Windows SDK projection: awaiting WinRT
// operations and turning them into Tasks. The stand-in host's operations are Tasks already.
using System.Runtime.CompilerServices;
using Windows.Foundation;

namespace System;

public static class WindowsRuntimeSystemExtensions
{
    public static Task AsTask(this IAsyncAction source) => ((TaskAsyncAction)source).Task;

    public static Task AsTask(this IAsyncAction source, CancellationToken cancellationToken) =>
        source.AsTask().WaitAsync(cancellationToken);

    public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source) =>
        ((TaskAsyncOperation<TResult>)source).Task;

    public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source, CancellationToken cancellationToken) =>
        source.AsTask().WaitAsync(cancellationToken);

    public static TaskAwaiter GetAwaiter(this IAsyncAction source) => source.AsTask().GetAwaiter();

    public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source) => source.AsTask().GetAwaiter();
}
