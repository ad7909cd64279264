// Stands in for Windows.Foundation.IAsyncAction of the Windows SDK projection: a running WinRT
// action. The stand-in host runs it as a .NET Task (see System.WindowsRuntimeSystemExtensions).
namespace Windows.Foundation;

public interface IAsyncAction
{
}
