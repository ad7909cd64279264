// Stands in for Windows.Foundation.TypedEventHandler<TSender, TResult> of the Windows SDK projection.
namespace Windows.Foundation;

public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
