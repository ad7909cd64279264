// Stands in for Microsoft.UI.Xaml.LaunchActivatedEventArgs of WinUI 3: the command-line arguments of the launch.
namespace Microsoft.UI.Xaml;

public sealed class LaunchActivatedEventArgs
{
    internal LaunchActivatedEventArgs(string arguments)
    {
        Arguments = arguments;
    }

    public string Arguments { get; }
}
