// Part of the Windows SDK stand-in (no public counterpart): the IAsyncAction and IAsyncOperation
// that the stand-in host hands out, each carrying the .NET Task that does the work.
namespace Windows.Foundation;

internal sealed class TaskAsyncAction : IAsyncAction
{
    internal TaskAsyncAction(Task task) => Task = task;

    internal Task Task { get; }

    internal static TaskAsyncAction Run(Func<Task> work) => new(work());

    internal static TaskAsyncAction Completed() => new(global::System.Threading.Tasks.Task.CompletedTask);

    internal static TaskAsyncAction Failed(Exception error) => new(global::System.Threading.Tasks.Task.FromException(error));
}

internal sealed class TaskAsyncOperation<TResult> : IAsyncOperation<TResult>
{
    internal TaskAsyncOperation(Task<TResult> task) => Task = task;

    internal Task<TResult> Task { get; }

    internal static TaskAsyncOperation<TResult> FromResult(TResult result) => new(global::System.Threading.Tasks.Task.FromResult(result));

    internal static TaskAsyncOperation<TResult> Failed(Exception error) => new(global::System.Threading.Tasks.Task.FromException<TResult>(error));
}
