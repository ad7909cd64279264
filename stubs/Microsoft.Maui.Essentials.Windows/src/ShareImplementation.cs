// Stands in for MAUI Essentials' Windows Share: there is no share sheet, so a request completes with nothing shared.
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace Microsoft.Maui.Essentials.Windows;

sealed class ShareImplementation : IShare
{
    public Task RequestAsync(ShareTextRequest request) => Task.CompletedTask;

    public Task RequestAsync(ShareFileRequest request) => Task.CompletedTask;

    public Task RequestAsync(ShareMultipleFilesRequest request) => Task.CompletedTask;
}
