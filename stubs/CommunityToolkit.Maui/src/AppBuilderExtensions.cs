// Stands in for CommunityToolkit.Maui.AppBuilderExtensions of the .NET MAUI Community Toolkit: the builder call
// that registers the toolkit. The stand-in has no handlers or services of its own to register.
namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder)
    {
        return builder;
    }
}
