// Stands in for the window handler of MAUI's own Windows build, which the package's plain net10.0 build lacks (its
// handler there makes no platform window): the MAUI window's platform view is the WinUI window the start class
// made, whose content is the root element the window's pages are drawn in, as on Windows.
using Microsoft.Maui.Handlers;

namespace GalriVio.PhotoBoothPro.WinUI;

public sealed class WinUIWindowHandler(Microsoft.UI.Xaml.Window platformWindow) : WindowHandler
{
    protected override object CreatePlatformElement()
    {
        platformWindow.Content ??= new Microsoft.UI.Xaml.FrameworkElement();
        return platformWindow;
    }
}
