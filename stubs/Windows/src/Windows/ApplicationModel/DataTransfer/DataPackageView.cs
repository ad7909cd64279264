// Stands in for Windows.ApplicationModel.DataTransfer.DataPackageView of the Windows SDK projection:
// the read-only view of dragged or copied data, keyed by format name.
using Windows.Foundation;
using Windows.Storage;

namespace Windows.ApplicationModel.DataTransfer;

public sealed class DataPackageView
{
    private readonly IReadOnlyDictionary<string, object> _data;

    internal DataPackageView(IReadOnlyDictionary<string, object> data) => _data = data;

    public bool Contains(string formatId) => _data.ContainsKey(formatId);

    /// <summary>
    /// Only text and storage items can be read from this stub; the Windows class also offers
    /// AvailableFormats and readers such as GetBitmapAsync and GetHtmlFormatAsync.
    /// </summary>
    public IAsyncOperation<IReadOnlyList<IStorageItem>> GetStorageItemsAsync() =>
        _data.TryGetValue(StandardDataFormats.StorageItems, out object? items)
            ? TaskAsyncOperation<IReadOnlyList<IStorageItem>>.FromResult((IReadOnlyList<IStorageItem>)items)
            : TaskAsyncOperation<IReadOnlyList<IStorageItem>>.Failed(NotPresent(StandardDataFormats.StorageItems));

    public IAsyncOperation<string> GetTextAsync() =>
        _data.TryGetValue(StandardDataFormats.Text, out object? text)
            ? TaskAsyncOperation<string>.FromResult((string)text)
            : TaskAsyncOperation<string>.Failed(NotPresent(StandardDataFormats.Text));

    private static Exception NotPresent(string format) =>
        new global::System.Runtime.InteropServices.COMException($"The data package holds no '{format}' data.", unchecked((int)0x8004006A));
}
