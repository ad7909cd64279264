// Stands in for MAUI Essentials' Windows Launcher: there is no desktop to hand a link or file to, so nothing opens.
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.Essentials.Windows;

sealed class LauncherImplementation : ILauncher
{
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(false);

    public Task<bool> OpenAsync(Uri uri) => Task.FromResult(false);

    public Task<bool> OpenAsync(OpenFileRequest request) => Task.FromResult(false);

    public Task<bool> TryOpenAsync(Uri uri) => Task.FromResult(false);
}
