// Stands in for MAUI Essentials' Windows FilePicker: there is no dialog host, so every pick ends as a cancelled dialog.
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.Essentials.Windows;

sealed class FilePickerImplementation : IFilePicker
{
    public Task<FileResult?> PickAsync(PickOptions? options = null) => Task.FromResult<FileResult?>(null);

    public Task<IEnumerable<FileResult>?> PickMultipleAsync(PickOptions? options = null) =>
        Task.FromResult<IEnumerable<FileResult>?>([]);
}
