// Stands in for CommunityToolkit.Maui.MediaElementOptions (toolkit MediaElement package): the options handed to
// UseMauiCommunityToolkitMediaElement. The code sets none of them.
namespace CommunityToolkit.Maui;

public class MediaElementOptions
{
}
