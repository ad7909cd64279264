// Stands in for Microsoft.UI.Xaml.Input.KeyRoutedEventArgs of WinUI 3: the data of a key event. The
// stand-in host has no keyboard, so it never raises one.
using Windows.System;

namespace Microsoft.UI.Xaml.Input;

public sealed class KeyRoutedEventArgs : RoutedEventArgs
{
    internal KeyRoutedEventArgs(VirtualKey key)
    {
        Key = key;
    }

    public VirtualKey Key { get; }
}
