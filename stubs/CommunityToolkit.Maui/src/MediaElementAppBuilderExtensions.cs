// Stands in for the builder call of the toolkit's MediaElement package (CommunityToolkit.Maui.MediaElement),
// which registers the MediaElement control. Nothing in the code uses a MediaElement, so the stand-in only
// hands the options to the caller's delegate.
namespace CommunityToolkit.Maui;

public static class MediaElementAppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkitMediaElement(this MauiAppBuilder builder, Action<MediaElementOptions>? options = null)
    {
        options?.Invoke(new MediaElementOptions());
        return builder;
    }
}
