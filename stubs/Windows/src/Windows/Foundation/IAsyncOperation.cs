// Stands in for Windows.Foundation.IAsyncOperation<TResult> of the Windows SDK projection: a
// running WinRT operation with a result. The stand-in host runs it as a .NET Task (see
// System.WindowsRuntimeSystemExtensions).
namespace Windows.Foundation;

public interface IAsyncOperation<TResult>
{
}
