// Stands in for MAUI Essentials' Windows Browser: there is no desktop browser to hand a link to, so nothing opens.
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.Essentials.Windows;

sealed class BrowserImplementation : IBrowser
{
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Task.FromResult(false);
}
